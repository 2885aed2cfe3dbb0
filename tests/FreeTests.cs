/*
 * Tests the Free activity: its listing text, and that Clone puts the code into a new list. They
 * also test that its dialog keeps edits only on OK, and that Run, talking to the simulated Board
 * through a socat pseudo-terminal pair, passes on or stops depending on the configured frame
 * length.
 */
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Flowchart.Activity;
using KondoRobot.Rcb4;
using Xunit;

public class FreeTests
{
    [Fact]
    public void Listing()
    {
        IActivity activity = new Free.Free();
        Assert.Equal("Free", activity.BaseName);
        Assert.Equal("Position", activity.Group);
        Assert.Contains("サーボ", activity.Description);
    }

    [Fact]
    public void Clone()
    {
        var activity = new Free.Free { Hint = "h" };
        activity.ProgramCode.Add("1");
        var copy = (Free.Free)activity.Clone();
        Assert.Equal(new[] { "1" }, copy.ProgramCode);
        Assert.NotSame(activity.ProgramCode, copy.ProgramCode);
        Assert.Equal("h", copy.Hint);
    }

    [Fact]
    public void Edit()
    {
        var activity = new Free.Free { MyCanvas = new Canvas() };
        activity.ProgramCode.Add("1");
        string shown = null;
        foreach (var button in new[] { DialogResult.OK, DialogResult.Cancel })
        {
            // The timer ticks on the UI thread while the modal dialog runs, and stopping it first
            // makes each round act once.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                Form form = Application.OpenForms[0];
                // Keeps only the first round's text, which should be the stored "1".
                shown = shown ?? form.Controls[0].Text;
                // The OK round enters a blank line that should be dropped, and the Cancel round's
                // "4" should leave the code and hint unchanged.
                form.Controls[0].Text = button == DialogResult.OK ? "2\n\n3" : "4";
                form.Controls.OfType<Button>().First(b => b.DialogResult == button).PerformClick();
            };
            timer.Start();
            Assert.Equal(button, activity.ShowDialog());
        }
        Assert.Equal("1", shown);
        Assert.Equal(new[] { "2", "3" }, activity.ProgramCode);
        Assert.Equal("2\n3", activity.Hint);
    }

    [Fact]
    public void Run()
    {
        // The board waits 20 ms per frame, so this command's 10 frames give 200 ms before its
        // completion reply, whatever settings.Config.Frame says.
        using (var board = new Board(20))
        using (var port = new SerialPort(board.PortName) { ReadTimeout = 500 })
        {
            port.Open();
            var settings = new Rcb4 { ComPort = port };
            var activity = new Free.Free { MyCanvas = new Canvas { DataPack = settings }, Next = new ActivityBase() };
            // The first byte is the length 7 and byte 3 asks for 10 frames. The last byte, 138, is
            // the sum 7+15+1+10+76+29 that the board checks.
            activity.ProgramCode.Add("7,15,1,10,76,29,138");
            settings.Config.Frame = 20;
            Assert.Same(activity.Next, activity.Run());
            Assert.False(activity.Checked);
            // Run is expected to restore the port's 500 ms timeout after each call.
            Assert.Equal(500, port.ReadTimeout);
            settings.Config.Frame = 10;
            Assert.Same(ActivityBase.Empty, activity.Run());
            Assert.True(activity.Checked);
            Assert.Equal(500, port.ReadTimeout);
        }
    }
}
