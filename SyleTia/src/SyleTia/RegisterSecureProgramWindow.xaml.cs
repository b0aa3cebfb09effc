/*
 * Examines a running process by its ID and, once the bridge reports that the examination passed,
 * lets an administrator register its image as a secure program. Exam_Click resolves the image path
 * and starts the examination, then a background thread polls the bridge once a second until the
 * check passes or its token is cancelled. It always ends the examination through the bridge before
 * stopping. The registration fields stay disabled until that pass, and Register_Click sends them
 * with the administrator's credentials and acts on the returned code. Stop_Click and closing the
 * window cancel the current run's token.
 */
using SyleTia.cutie;
using System;
using System.Threading;
using System.Windows;

namespace SyleTia
{
    /// <summary>
    /// RegisterSecureProgramWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class RegisterSecureProgramWindow : Window
    {
        /// <summary>
        /// One per examination, so a Stop click or closing the window ends only the polling
        /// thread of that run.
        /// </summary>
        CancellationTokenSource stopRequested = null;
        public RegisterSecureProgramWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cancel belongs to this set too, so it stays disabled until an examination passes.
        /// </summary>
        private void EnableRegisterItems(bool enable)
        {
            ProgramName.IsEnabled = enable;
            Description.IsEnabled = enable;
            AdminID.IsEnabled = enable;
            AdminPassword.IsEnabled = enable;
            Register.IsEnabled = enable;
            Cancel.IsEnabled = enable;
        }

        /// <summary>
        /// Starting state: only the process ID entry and Exam are usable, and the path fields are
        /// read-only because the bridge fills them.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            EnableRegisterItems(false);
            Location.IsReadOnly = true;
            ImageName.IsReadOnly = true;
            Stop.IsEnabled = false;
            ProcessID.Focus();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Ends the polling thread of the current run; the token is null when no examination
            // was started.
            stopRequested?.Cancel();
        }

        private void Exam_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(ProcessID.Text))
            {
                Common.ShowError("Process ID", "Input the process ID to examine");
                ProcessID.Focus();
                return;
            }

            int pid = 0;
            try
            {
                // int.Parse throws on non-digits or values beyond Int32, which the catch reports
                // as an invalid ID.
                pid = int.Parse(ProcessID.Text);
            }
            catch (Exception)
            {
                Common.ShowError("Process ID", "Invalid a process ID");
                ProcessID.Text = "";
                ProcessID.Focus();
                return;
            }

            // An empty path means the bridge couldn't resolve the ID to a process.
            string path = LugClient.BridgeWrapper.GetProcessImagePath(pid);
            if (string.IsNullOrEmpty(path))
            {
                Common.ShowError("Process ID", "Invalid a process ID");
                ProcessID.Text = "";
                ProcessID.Focus();
                return;
            }

            string image_name = path;

            // With no backslash the whole path is the image name; "C:\Apps\tool.exe" gives
            // "tool.exe".
            int idx = path.LastIndexOf('\\');

            if (idx != -1)
                image_name = path.Substring(idx + 1);

            Location.Text = path;
            ImageName.Text = image_name;

            // Locks the ID entry while an examination runs, so a second one can't start until Stop
            // or a failure restores these controls.
            Exam.IsEnabled = false;
            ProcessID.IsEnabled = false;
            Progress.Visibility = Visibility.Visible;
            Stop.IsEnabled = true;

            bool success = LugClient.BridgeWrapper.StartTestingSecureProgram(pid);
            if (!success)
            {
                Common.ShowError("Examine", "Failed to examine the process!");
                ProcessID.Text = "";

                // Rolls back the controls switched on just above, because no polling thread exists
                // to finish.
                Stop.IsEnabled = false;
                Progress.Visibility = Visibility.Hidden;
                ProcessID.IsEnabled = true;
                Exam.IsEnabled = true;
                ProcessID.Focus();
                return;
            }

            // A new source only after a successful start, so a stop of an earlier run neither
            // ends the new loop nor lets the earlier one go on.
            CancellationTokenSource stop = stopRequested = new CancellationTokenSource();

            // Polls once a second; each pass checks the token again after sleeping, so a stop
            // during the sleep skips the bridge query.
            Thread t = new Thread(() =>
            {
                bool passed = false;
                while (!stop.IsCancellationRequested)
                {
                    Thread.Sleep(1000);
                    if (!stop.IsCancellationRequested && LugClient.BridgeWrapper.IsPassedTestingSecureProgram(pid))
                    {
                        passed = true;
                        break;
                    }
                }

                // Reached both on a pass and on cancellation, so the bridge's examination is ended
                // either way.
                LugClient.BridgeWrapper.FinishTestingSecureProgram(pid);

                // A cancelled run changes no controls here, because Stop_Click has already
                // restored them.
                if (passed)
                {
                    Common.RunUI(() =>
                    {
                        EnableRegisterItems(true);
                        Stop.IsEnabled = false;
                        Progress.Visibility = Visibility.Hidden;
                        PassedMark.Visibility = Visibility.Visible;
                        ProgramName.Focus();
                    });
                }
            });

            t.Start();
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            Stop.IsEnabled = false;
            Progress.Visibility = Visibility.Hidden;
            ProcessID.IsEnabled = true;
            Exam.IsEnabled = true;
            ProcessID.Focus();
            stopRequested.Cancel();
        }

        /// <summary>
        /// Marked unsafe because the bridge writes the program's sequence number through a pointer
        /// to the local seq.
        /// </summary>
        private unsafe void Register_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(ProgramName.Text))
            {
                Common.ShowError("Program Name Required", "Input the program name first");
                return;
            }

            if (string.IsNullOrEmpty(AdminID.Text) || string.IsNullOrEmpty(AdminPassword.Password))
            {
                Common.ShowError("Approve Required", "To register the secure program, an administrator's ID and password are required");
                return;
            }

            long seq = 0;

            int nResult = LugClient.BridgeWrapper.RegisterSecureProgram(Location.Text, ProgramName.Text, Description.Text, AdminID.Text, AdminPassword.Password, &seq);

            switch (nResult)
            {
                case -1: /** failed to check server */
                    Common.ShowError("Network Problem", "The network has something wrong, couldn't reach to the server");
                    return;
                // The bridge filled seq with the existing entry, so this image's hash is added to
                // that program instead of creating a new one.
                case 1: /** the secure program had been registered already */
                    nResult = LugClient.BridgeWrapper.AddSecureProgramHash(seq, Location.Text, Description.Text, AdminID.Text, AdminPassword.Password);
                    switch (nResult)
                    {
                        case -1: /** failed to check server */
                            Common.ShowError("Network Problem", "The network has something wrong, couldn't reach to the server");
                            return;
                        case 1: /** the secure program had been registered already */
                            Common.ShowError("Duplicated", "The program had been registered already");
                            return;
                        case 2: /** the id and password is wrong */
                            Common.ShowError("Failed Authentication", "Input the right ID and password for the administrator");
                            return;
                        case 3: /** the request had invalid parameter. (PROGRAM_NAME | DESCRIPTION) */
                            Common.ShowError("System has problem", "Can't register the secure program by the system problem");
                            return;
                        // The same security-enforcement failure as below: the window closes and
                        // the application exits.
                        case 4:
                            Common.ShowError(Common.GetString("Security Enforcement"), Common.GetString("Failed enable the security enforcement. Check the important services running"));

                            Close();
                            Common.ExitApplication(false);
                            return;
                        case 0:
                            Close();
                            return;
                        // Unknown codes return without a message and leave the window open.
                        default:
                            return;
                    }
                case 2: /** the id and password is wrong */
                    Common.ShowError("Failed Authentication", "Input the right ID and password for the administrator");
                    return;
                case 4:
                    Common.ShowError(Common.GetString("Security Enforcement"), Common.GetString("Failed enable the security enforcement. Check the important services running"));

                    Close();
                    Common.ExitApplication(false);
                    return;
                // Only code 0 reaches the Close below.
                case 0:
                    break;
                default:
                    return;
            }

            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
