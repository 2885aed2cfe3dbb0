/*
 * Runs the Free activity against an RCB-4 board over a serial port: with no arguments it starts
 * the simulated Board and opens the port it links, otherwise it opens the port named by the first
 * argument. It shows the edit dialog and, on OK, prints the stored code, runs the activity once
 * and prints a clone.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using Flowchart.Activity;
using KondoRobot.Rcb4;

public static class Program
{
    public static void Main(string[] args)
    {
        // The simulated board waits command byte 3 times this many milliseconds before its
        // completion reply, and the settings the activity reads use the same frame.
        const int frame = 10;
        Board board = args.Length == 0 ? new Board(frame) : null;
        // 115200 baud with even parity matches the end the simulated board opens.
        var port = new SerialPort(board == null ? args[0] : board.PortName, 115200, Parity.Even) { ReadTimeout = 1000 };
        port.Open();
        var settings = new Rcb4 { ComPort = port };
        settings.Config.Frame = frame;
        var free = new Free.Free { MyCanvas = new Canvas { DataPack = settings }, Next = new ActivityBase() };
        Console.WriteLine(free.BaseName + ", " + free.Group + ": " + free.Description);
        if (free.ShowDialog() != DialogResult.OK)
        {
            Console.WriteLine("Cancel: nothing changed");
        }
        else
        {
            Console.WriteLine("stored: " + string.Join(" / ", free.ProgramCode) + ", hint: " + free.Hint);
            Console.WriteLine((free.Run() == ActivityBase.Empty ? "stopped: Empty" : "passed on") + ", Checked: " + free.Checked);
            free = (Free.Free)free.Clone();
            Console.WriteLine("clone: " + string.Join(" / ", free.ProgramCode) + ", hint: " + free.Hint);
        }
        port.Close();
        // The board is null when a port name was given; disposing it kills socat and deletes both
        // port links.
        board?.Dispose();
    }
}
