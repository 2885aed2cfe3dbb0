// Stand-ins for the host program's libraries and, as Board, for the RCB-4 board.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Extensions.Collections;

namespace Flowchart.Activity
{
    public interface IActivity : ICloneable
    {
        string Description { get; }
        string Group { get; }
        string BaseName { get; }
        int ImageIndex { get; set; }
        Guid GUID { get; set; }
        string Path { get; set; }
        Point Location { get; set; }
        Size Size { get; set; }
        StringList ProgramCode { get; set; }
        string Hint { get; set; }
        DialogResult ShowDialog();
    }

    public class ActivityBase
    {
        public static ActivityBase Empty = new ActivityBase();

        public int ImageIndex;
        public Guid GUID;
        public string Path;
        public Point Location;
        public Size Size;
        public StringList ProgramCode = new StringList();
        public string Hint;
        public bool Checked;
        public Canvas MyCanvas;

        public ActivityBase Next;

        public virtual ActivityBase Run()
        {
            return this.Next;
        }
    }

    public class Canvas
    {
        public object DataPack;
    }
}

namespace Extensions.Collections
{
    public class StringList : List<string>
    {
    }

    public class ByteList : List<byte>
    {
        public string CommaText
        {
            set
            {
                this.Clear();
                this.AddRange(Array.ConvertAll(value.Split(','), byte.Parse));
            }
        }

        public byte[] Bytes
        {
            get { return this.ToArray(); }
        }
    }
}

namespace KondoRobot.Rcb4
{
    public class Rcb4
    {
        public SerialPort ComPort;
        public Settings Config = new Settings();

        public class Settings
        {
            public double Frame;
        }
    }

    public class Board : IDisposable
    {
        public string PortName = Path.GetTempPath() + Guid.NewGuid();
        private Process socat;
        private SerialPort port;
        private int frame;

        public Board(int frame)
        {
            this.frame = frame;
            this.socat = Process.Start("socat", "pty,raw,echo=0,link=" + this.PortName + "b pty,raw,echo=0,link=" + this.PortName);
            while (!File.Exists(this.PortName))
            {
                Thread.Sleep(10);
            }
            this.port = new SerialPort(this.PortName + "b", 115200, Parity.Even);
            this.port.Open();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            this.socat.Kill();
            this.port.Close();
            File.Delete(this.PortName);
            File.Delete(this.PortName + "b");
        }

        private static byte Sum(byte[] data)
        {
            return (byte)data.Take(data.Length - 1).Sum(b => b);
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    var command = new byte[this.port.ReadByte()];
                    command[0] = (byte)command.Length;
                    for (int i = 1; i < command.Length; i++)
                    {
                        command[i] = (byte)this.port.ReadByte();
                    }
                    bool ack = Sum(command) == command.Last();
                    this.Send(4, command[1], (byte)(ack ? 6 : 0x15), 0);
                    if (ack)
                    {
                        Thread.Sleep(command[3] * this.frame);
                        this.Send(8, command[1], 6, 0, 0, 0, 0, 0);
                    }
                }
            }
            catch (Exception)
            {
                // The port was closed.
            }
        }

        private void Send(params byte[] reply)
        {
            reply[reply.Length - 1] = Sum(reply);
            this.port.Write(reply, 0, reply.Length);
        }
    }
}

namespace KondoRobot.Rcb4.Flow.Activity
{
    public static class Command
    {
        public static bool Synchronize(SerialPort port, byte[] command, ref byte[] reply)
        {
            port.Write(command, 0, command.Length);
            return WaitResponse(port, ref reply) && reply[2] == 6;
        }

        public static bool WaitResponse(SerialPort port, ref byte[] response)
        {
            try
            {
                for (int n = 0; n < response.Length;)
                {
                    n += port.Read(response, n, response.Length - n);
                }
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }
    }
}

namespace KondoRobot.Rcb4.Dialogs
{
    public class LinkFreeDialog : Form
    {
        public Rcb4 Rcb4Settings;
        public StringList ProgramCode = new StringList();
        public string Hint;
        private TextBox box = new TextBox { Multiline = true, Dock = DockStyle.Fill };

        public LinkFreeDialog()
        {
            this.Controls.Add(this.box);
            this.Controls.Add(new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom });
            this.Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom });
        }

        public new DialogResult ShowDialog()
        {
            this.box.Lines = this.ProgramCode.ToArray();
            DialogResult result = base.ShowDialog();
            if (result == DialogResult.OK)
            {
                this.ProgramCode.Clear();
                this.ProgramCode.AddRange(Array.FindAll(this.box.Lines, l => l.Trim() != ""));
                this.Hint = string.Join("\n", this.ProgramCode);
            }
            return result;
        }
    }
}
