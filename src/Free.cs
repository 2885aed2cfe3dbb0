/*
 * Defines a flowchart activity whose stored program is one line of comma-separated bytes, which it
 * sends to the RCB4 board over the serial port before waiting for the board's reply. ShowDialog
 * copies the stored lines into LinkFreeDialog and writes them back, along with the hint, only when
 * the dialog returns OK. Run later parses the first line back into bytes. Clone copies the hint
 * and lines into a new instance, and the IActivity members forward to ActivityBase.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;
using Extensions.Collections;
using Flowchart.Activity;
using KondoRobot.Rcb4;
using KondoRobot.Rcb4.Flow.Activity;
using KondoRobot.Rcb4.Dialogs;

namespace Free
{
    /// <summary>
    /// 自由にサーボモータを動かすアクティビティです。
    /// </summary>
    public class Free : ActivityBase, IActivity
    {
        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public Free()
        {
        }

        /// <summary>
        /// mtfファイルに保存するアクティビティの説明です。
        /// </summary>
        public string Description
        {
            get { return global::Free.Properties.Resource.DescriptionText; }
        }

        public string Group
        {
            get { return "Position"; }
        }

        /// <summary>
        /// mtfファイルに保存する識別文字列です。
        /// </summary>
        public string BaseName
        {
            get { return "Free"; }
        }

        /// <summary>
        /// アクティビティを複製します。
        /// </summary>
        /// <returns>複製されたアクティビティを返します。</returns>
        public object Clone()
        {
            var free = new Free { Hint = this.Hint };
            // The clone gets its own list holding the same line strings, so adding or removing
            // lines in one activity leaves the other unchanged.
            free.ProgramCode.AddRange(this.ProgramCode);
            return free;
        }

        /// <summary>
        /// アクティビティを実行します。
        /// </summary>
        /// <returns>このメソッドを呼び出した直後にコントロールが渡ることになるアクティビティを返します。</returns>
        public override ActivityBase Run()
        {
            // Checked is cleared only on the normal path, so it stays true when the reply wait
            // fails and Empty is returned.
            this.Checked = true;
            byte[] data = new byte[4];
            // With zero lines or more than one, no serial exchange happens and control passes
            // straight to base.Run().
            if (this.ProgramCode.Count == 1)
            {
                var line = new ByteList();
                // line[3] of the parsed bytes is used below to size the reply timeout.
                line.CommaText = ProgramCode[0];

                // 1行のみの場合は所定の動作を実行する
                Rcb4 settings = this.MyCanvas.DataPack as Rcb4;
                SerialPort comPort = settings.ComPort;
                // The reply is awaited only when Synchronize returns true; a false result still
                // continues as a normal run.
                if (Command.Synchronize(comPort, line.Bytes, ref data))
                {
                    // The port's timeout is saved and replaced by Frame * (line[3] + 5). For
                    // example, Frame 10 and line[3] = 20 give 10 * 25 = 250, which SerialPort
                    // treats as milliseconds.
                    int readTimeOut = comPort.ReadTimeout;
                    // 動作の所要時間とレスポンス開始までの時刻を周期で換算しタイムアウト時間に設定する
                    int aTimeOut = (int)settings.Config.Frame * (line[3] + 5);
                    // 応答待ちのタイムアウト時間を設定する
                    comPort.ReadTimeout = aTimeOut;
                    byte[] response = new byte[8];
                    bool received = Command.WaitResponse(comPort, ref response);
                    // The saved timeout is restored before the result is checked, so the shared
                    // port gets its original value back whether or not a reply arrived.
                    comPort.ReadTimeout = readTimeOut;
                    if (!received)
                    {
                        // Returns ActivityBase.Empty instead of whatever activity base.Run() would
                        // hand control to.
                        return ActivityBase.Empty;
                    }
                }

            }

            this.Checked = false;
            return base.Run();
        }

        /// <summary>
        /// フリードライブフォームを表示します。
        /// </summary>
        /// <returns>フリードライブフォームで決定ボタンが押されていれば戻り値はOKです。</returns>
        public DialogResult ShowDialog()
        {
            var form = new LinkFreeDialog();
            // The dialog receives the canvas's board settings so it can work with the same port
            // and configuration.
            form.Rcb4Settings = this.MyCanvas.DataPack as Rcb4;
            foreach (string s in this.ProgramCode)
            {
                form.ProgramCode.Add(s);
            }
            // On any result other than OK, ProgramCode and Hint are left untouched.
            DialogResult rt = form.ShowDialog();
            if (rt == DialogResult.OK)
            {
                // Clearing and refilling keeps the same list object rather than swapping in the
                // dialog's list.
                this.ProgramCode.Clear();
                foreach (string s in form.ProgramCode)
                {
                    this.ProgramCode.Add(s);
                }
                this.Hint = form.Hint;
            }
            return rt;
        }

        #region IActivity メンバ

        /// <summary>
        /// The explicit IActivity members only pass reads and writes through to the ActivityBase
        /// members of the same name.
        /// </summary>
        int IActivity.ImageIndex
        {
            get
            {
                return base.ImageIndex;
            }
            set
            {
                base.ImageIndex = value;
            }
        }

        Guid IActivity.GUID
        {
            get
            {
                return base.GUID;
            }
            set
            {
                base.GUID = value;
            }
        }

        string IActivity.Path
        {
            get
            {
                return base.Path;
            }
            set
            {
                base.Path = value;
            }
        }

        Point IActivity.Location
        {
            get
            {
                return base.Location;
            }
            set
            {
                base.Location = value;
            }
        }

        Size IActivity.Size
        {
            get
            {
                return base.Size;
            }
            set
            {
                base.Size = value;
            }
        }

        StringList IActivity.ProgramCode
        {
            get
            {
                return base.ProgramCode;
            }
            set
            {
                base.ProgramCode = value;
            }
        }

        String IActivity.Hint
        {
            get
            {
                return base.Hint;
            }
            set
            {
                base.Hint = value;
            }
        }

        #endregion
    }
}
