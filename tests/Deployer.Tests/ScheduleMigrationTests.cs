using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32.TaskScheduler;
using Talnelio.Common.MessageBoxes;
using Talnelio.DE2.BusinessLogic.GUI;
using Xunit;

namespace Deployer.Tests
{
    /// <summary>
    /// 059's ScheduleCommitCommandsForm (what a SharePoint target store's "Schedule Migrate" opens with the project's
    /// path), on the Task Scheduler's stand-in.
    /// </summary>
    public class ScheduleMigrationTests
    {
        // The form, shown as the command shows it: a first tick does the user's part and clicks the button, later ones answer
        // its messages Yes (or OK).
        private static void Show(string project, Action<ScheduleCommitCommandsForm> act, string button)
        {
            using (var form = new ScheduleCommitCommandsForm(project))
            using (var timer = new Timer { Interval = 300 })
            {
                int ticks = 0;
                timer.Tick += (sender, e) =>
                {
                    if (ticks++ == 0)
                    {
                        act(form);
                        // Clicked after the tick: Mono's timer doesn't tick again while a tick runs.
                        form.BeginInvoke((MethodInvoker)Find<Button>(form, button).PerformClick);
                    }
                    else if (ticks > 30)
                        form.Close(); // still open: the form refused
                    foreach (Form open in Application.OpenForms.OfType<MessageBoxForm>().ToList())
                    {
                        Button[] buttons = ConnectionWizardTests.All(open).OfType<Button>().ToArray();
                        (buttons.FirstOrDefault(b => b.DialogResult == DialogResult.Yes) ?? buttons.First()).PerformClick();
                    }
                };
                timer.Start();
                form.ShowDialog();
            }
        }

        private static T Find<T>(Form form, string name) where T : Control { return (T)form.Controls.Find(name, true).Single(); }

        [Fact]
        public void ASavedTaskRunsTheDeployersCommitOfTheProjectAndTheFormOpenedAgainShowsIt()
        {
            string project = Path.Combine(Path.GetTempPath(), "Site " + Guid.NewGuid().ToString("N") + ".tde");
            string name = Path.GetFileNameWithoutExtension(project) + "_Normal";
            DateTime start = DateTime.Today.AddDays(2).AddHours(14).AddMinutes(30);
            Show(project, form =>
            {
                Find<DateTimePicker>(form, "txtNormaldate").Value = start;
                Find<DateTimePicker>(form, "txtNormaltime").Value = start;
                Find<RadioButton>(form, "rbtnNogui").Checked = true;
            }, "btnSave");
            using (var ts = new TaskService())
            {
                var run = (ExecAction)Assert.Single(ts.GetTask(name).Definition.Actions);
                Assert.Equal(Application.ExecutablePath, run.Path);
                Assert.Equal("\"" + project + "\" /nogui /commit /schedule ", run.Arguments);
            }
            DateTime shown = DateTime.MinValue;
            bool nogui = false;
            Show(project, form =>
            {
                shown = Find<DateTimePicker>(form, "txtNormaldate").Value.Date + Find<DateTimePicker>(form, "txtNormaltime").Value.TimeOfDay;
                nogui = Find<RadioButton>(form, "rbtnNogui").Checked;
            }, "btnDelete");
            Assert.Equal(start, shown);
            Assert.True(nogui);
            // Gone after the form's Delete answered Yes.
            using (var ts = new TaskService())
                Assert.Null(ts.GetTask(name));
        }
    }
}
