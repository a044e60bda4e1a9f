/*
 * Runs custom setup steps for the application's Windows installer through the
 * System.Configuration.Install lifecycle. Install reads the target folder, user name and shortcut
 * choice from the context parameters, stores them in the saved state, grants limited folder and
 * file rights to the built-in Users group, logs the values and may add an all-users desktop
 * shortcut. Commit reads that saved folder back, runs an embedded script resource for URL
 * reservations, then writes and runs an elevated batch file that recreates the inbound firewall
 * rules. Uninstall reads the same saved state to delete the firewall rules and the native image,
 * then removes the shortcut and log, ignoring failures.
 */
using IWshRuntimeLibrary;
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Welnenix.Zenvatro.Installer.Properties;

namespace Welnenix.Zenvatro.Installer
{
    /// <summary>
    /// The attribute lets installer tools such as installutil and setup custom actions find and run
    /// this class.
    /// </summary>
    [RunInstaller(true)]
    public class Installer1 : System.Configuration.Install.Installer
    {
        private IContainer components;

        public Installer1()
        {
            InitializeComponent();
        }

        // This method is called when the installer is committed. Reserve the URLs and set up the firewall rules.
        public override void Commit(IDictionary savedState)
        {
            // The base commit runs first, so the standard commit work finishes before the custom
            // steps start.
            base.Commit(savedState);

            // Write a temp file containing all the URL reservation stuff and run it. The unique name keeps
            // other users from placing or swapping the file before it runs.
            string tmpFile = Path.Combine(Path.GetTempPath(), "InstallUrlReservation" + Guid.NewGuid().ToString("N") + ".cmd");
            // The script text comes from a project resource and is written out unchanged; the .cmd
            // extension makes it run as a batch script.
            string fileContent = Resources.InstallUrlReservation;
            try
            {
                File.WriteAllText(tmpFile, fileContent);
                ProcessStartInfo startInfo = new ProcessStartInfo { FileName = tmpFile };
                using var proc = Process.Start(startInfo);
                // Waits at most 5 seconds. A nonzero exit code throws here, and the catch below
                // wraps it, giving for example "The URL reservation failed: exit code 1".
                if (proc.WaitForExit(5000))
                {
                    int exitCode = proc.ExitCode;
                    if (exitCode != 0)
                    {
                        throw new InstallException("exit code " + exitCode);
                    }
                }
                else
                {
                    // The process is killed before throwing, so the script is no longer running
                    // when finally deletes its file.
                    proc.Kill();
                    throw new InstallException("timed out");
                }
            }
            catch (Exception e)
            {
                // Every failure, including the ones thrown just above, surfaces as one
                // InstallException that keeps the inner exception; throwing from Commit fails the
                // installation.
                throw new InstallException("The URL reservation failed: " + e.Message, e);
            }
            finally
            {
                // Always try to delete the temp file.
                try
                {
                    // Deleting a file that is already gone doesn't throw, and any other error is
                    // ignored so cleanup never replaces the exception in flight.
                    File.Delete(tmpFile);
                }
                catch (Exception)
                {
                }
            }

            // The "TargetDir" key must match the one Install stores. The rule name is the folder's
            // last segment, so C:\Apps\Zenvatro gives "Zenvatro", and Uninstall derives it the
            // same way.
            string targetDir = savedState["TargetDir"].ToString();
            string firewallRuleName = new DirectoryInfo(targetDir).Name;
            string text = "@ECHO OFF\r\n";
            // Deleting by name first removes rules left by an earlier install, so reinstalling
            // doesn't stack duplicates. All three added rules share the name, so this single
            // delete removes them together.
            text += "netsh advfirewall firewall delete rule name=\"" + firewallRuleName + "\"\r\n";
            text += "netsh advfirewall firewall add rule name=\"" + firewallRuleName + "\" dir=in program=System action=allow profile=private,domain localport=7071-7075 protocol=tcp\r\n";
            text += "netsh advfirewall firewall add rule name=\"" + firewallRuleName + "\" dir=in action=allow profile=public localport=7071-7075 protocol=tcp\r\n";
            text += "netsh advfirewall firewall add rule name=\"" + firewallRuleName + "\" dir=in program=\"" + Path.Combine(targetDir, "ZENVATRO.exe") + "\" action=allow profile=any localport=4242,4711-4715 protocol=udp\r\n";

            // The batch file gets a fresh GUID name. tmpFile is reused to catch the script's
            // output, and GetTempFileName creates it as an empty file.
            string tmpBatchFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bat");
            tmpFile = Path.GetTempFileName();

            // UseShellExecute must be true for Verb to take effect, and then output can't be
            // redirected through Process, so cmd does the redirect itself. The extra outer quote
            // pair is stripped by cmd's /C quote handling, which leaves both quoted paths intact
            // even when they contain spaces.
            var info = new ProcessStartInfo("cmd.exe")
            {
                Arguments = "/C \"\"" + tmpBatchFile + "\" > \"" + tmpFile + "\"\"",
                RedirectStandardOutput = false,
                UseShellExecute = true,
                CreateNoWindow = true
            };
            // On major version 6 and later, the runas verb requests elevation, which netsh needs
            // to change firewall rules.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                info.Verb = "runas";
            }

            try
            {
                File.WriteAllText(tmpBatchFile, text);
                using Process process = Process.Start(info);

                if (process.WaitForExit(60000))
                {
                    if (process.ExitCode != 0)
                    {
                        // On failure, the captured console output, trimmed of trailing newlines,
                        // becomes the message, so the user sees netsh's own text.
                        string error = File.ReadAllText(tmpFile).TrimEnd();
                        throw new InstallException(error);
                    }
                }
                else
                {
                    process.Kill();
                    throw new InstallException("timed out");
                }
            }
            catch (Exception e)
            {
                throw new InstallException("The firewall rules could not be set: " + e.Message, e);
            }
            finally
            {
                // Always try to delete the temp files.
                try
                {
                    // Each delete has its own try, so a failure on the batch file still lets the
                    // output file be removed.
                    File.Delete(tmpBatchFile);
                }
                catch (Exception)
                {
                }
                try
                {
                    File.Delete(tmpFile);
                }
                catch (Exception)
                {
                }
            }
        }

        // This method is called when the installer is started. Save some vars off to be used later during uninstall.
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // A missing parameter gives null, and ToString then throws, which fails Install.
            // Substring drops exactly one final character, so the value must arrive with a
            // trailing separator: "C:\Apps\Zenvatro\" becomes "C:\Apps\Zenvatro". An empty value
            // would throw.
            var targetDir = Context.Parameters["KV_TARGETDIR"].ToString();

            // Get rid of the trailing backslash.
            targetDir = targetDir.Substring(0, targetDir.Length - 1);
            var user = Context.Parameters["KV_USERNAME"].ToString();
            var addDesktopShortcut = Context.Parameters["KV_ADD_DESKTOP_SHORTCUT"].ToString();

            // It is important that these strings match exactly the ones used in the Commit and Uninstall methods.
            stateSaver.Add("TargetDir", targetDir);
            // The saved state is handed back to Commit, Rollback and Uninstall, which read these
            // keys.
            stateSaver.Add("AddDesktopShortcut", addDesktopShortcut);
            stateSaver.Add("User", user);

            // An exception from the permission changes propagates out of Install, so the
            // installation fails and rollback runs.
            SetFolderPermissions(targetDir);

            // AppendAllText creates the log on its first call, then appends to it.
            File.AppendAllText(Path.Combine(targetDir, "Welnenix.Zenvatro.Installer.log"), "TargetDir: " + targetDir + "\r\n");
            File.AppendAllText(Path.Combine(targetDir, "Welnenix.Zenvatro.Installer.log"), "UserName: " + user + "\r\n");
            File.AppendAllText(Path.Combine(targetDir, "Welnenix.Zenvatro.Installer.log"), "AddDesktopShortcut: " + addDesktopShortcut + "\r\n");

            // Check for desktop shortcut toggle being selected
            if (addDesktopShortcut == "1")
            {
                // Only the exact string "1" adds the shortcut; "0", an empty value or "true" skip
                // it.
                CreateDesktopShortcut(targetDir, user);
            }
        }

        // Users may add files to the folder (ZENVATRO saves its config through a new temp file) and change
        // only the files ZENVATRO writes there, not the program files.
        private static void SetFolderPermissions(string folderPath)
        {
            // The well-known SID identifies the Users group whatever its localized display name.
            var users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            var directoryInfo = new DirectoryInfo(folderPath);
            var directorySecurity = directoryInfo.GetAccessControl();
            // InheritanceFlags.None keeps this rule on the folder itself, so Users can create new
            // files but gain no rights over existing files or subfolders.
            var rule = new FileSystemAccessRule(
                users,
                FileSystemRights.CreateFiles,
                InheritanceFlags.None,
                PropagationFlags.None,
                AccessControlType.Allow);
            // The rule is merged into the ACL read from disk, so existing entries remain; nothing
            // changes until SetAccessControl writes it back.
            directorySecurity.AddAccessRule(rule);
            directoryInfo.SetAccessControl(directorySecurity);
            foreach (string fileName in new[] { "ZENVATRO.exe.config", "AnalysisResults.xfdf" })
            {
                var fileInfo = new FileInfo(Path.Combine(folderPath, fileName));
                // OpenOrCreate makes an empty file if none exists, so an ACL can be attached
                // before the application writes it. Existing content is left alone, and Dispose
                // closes the handle at once.
                fileInfo.Open(FileMode.OpenOrCreate).Dispose();
                var fileSecurity = fileInfo.GetAccessControl();
                // Modify lets Users read, write and delete these two files only.
                fileSecurity.AddAccessRule(new FileSystemAccessRule(users, FileSystemRights.Modify, AccessControlType.Allow));
                fileInfo.SetAccessControl(fileSecurity);
            }
        }

        /// <summary>
        /// Errors are logged and swallowed, so a failed shortcut doesn't fail the install. The user
        /// name appears only in that log message, because the shortcut goes to the all-users
        /// desktop.
        /// </summary>
        private static void CreateDesktopShortcut(string targetDir, string user)
        {
            try
            {
                string shortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), "ZENVATRO.lnk");
                File.AppendAllText(Path.Combine(targetDir, "Welnenix.Zenvatro.Installer.log"), "ShortcutPath: " + shortcutPath + "\r\n");
                string targetShortcutPath = Path.Combine(targetDir, "ZENVATRO.exe");
                File.AppendAllText(Path.Combine(targetDir, "Welnenix.Zenvatro.Installer.log"), "ShortcutTargetPath: " + targetShortcutPath + "\r\n");
                CreateShortcut(shortcutPath, targetShortcutPath);
            }
            catch (Exception e)
            {
                File.AppendAllText(Path.Combine(targetDir, "Welnenix.Zenvatro.Installer.log"), $"Error: Could not create desktop shortcut for user {user}. {e}\r\n");
            }
        }

        private static void CreateShortcut(string shortcutPath, string targetPath)
        {
            // The Windows Script Host shell object returns a shortcut object for the .lnk path,
            // and nothing reaches disk until Save.
            var shell = new WshShell();

            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);
            shortcut.Description = "ZENVATRO";
            shortcut.TargetPath = targetPath;
            // The working directory is the executable's folder, so relative paths used by the
            // program resolve there.
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);
            shortcut.Save();
        }

        // When we get here, the install failed. Welnenix.Zenvatro.Installer.log is not deleted so that
        // someone can look at it to diagnose the issue.
        public override void Rollback(IDictionary savedState)
        {
            // Only the base rollback runs. The firewall and URL changes happen in Commit, which
            // runs only after Install succeeds.
            base.Rollback(savedState);
        }

        // This method is called when the uninstaller is run. Use the state variables to uninstall
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            // Same key and same name derivation as Commit, so the delete below matches the rules
            // added there.
            string targetDir = savedState["TargetDir"].ToString();
            string firewallRuleName = new DirectoryInfo(targetDir).Name;

            string text = "@ECHO OFF\r\n";
            text += "netsh advfirewall firewall delete rule name=\"" + firewallRuleName + "\"\r\n";
            // ngen uninstall removes the native image for the executable, using a fixed framework
            // path.
            text += @"C:\Windows\Microsoft.Net\Framework\v4.0.30319\ngen.exe uninstall " + "\"" + Path.Combine(targetDir, "ZENVATRO.exe") + "\"" + "\r\n";

            string tmpBatchFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bat");
            string tmpFile = Path.GetTempFileName();
            
            // Same cmd invocation, output capture and elevation as in Commit.
            var info = new ProcessStartInfo("cmd.exe")
            {
                Arguments = "/C \"\"" + tmpBatchFile + "\" > \"" + tmpFile + "\"\"",
                RedirectStandardOutput = false,
                UseShellExecute = true,
                CreateNoWindow = true
            };
            if (Environment.OSVersion.Version.Major >= 6)
            {
                info.Verb = "runas";
            }

            // Unlike in Commit, errors are swallowed here, so uninstall goes on to remove the
            // shortcut and log.
            try
            {
                File.WriteAllText(tmpBatchFile, text);
                using Process process = Process.Start(info);

                if (process.WaitForExit(60000))
                {
                    if (process.ExitCode != 0)
                    {
                        string error = File.ReadAllText(tmpFile).TrimEnd();
                    }
                }
                else
                {
                    // On timeout the process is killed and uninstall continues without an error.
                    process.Kill();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Always try to delete the temp files.
                try
                {
                    File.Delete(tmpBatchFile);
                }
                catch (Exception)
                {
                }
                try
                {
                    File.Delete(tmpFile);
                }
                catch (Exception)
                {
                }
            }

            // Same all-users desktop path as CreateDesktopShortcut. The delete runs whether or not
            // a shortcut was created, since a missing file doesn't throw.
            string shortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), "ZENVATRO.lnk");
            try
            {
                File.Delete(shortcutPath);
            }
            catch (Exception)
            {
            }
            try
            {
                // The log is removed last, after every other uninstall step.
                File.Delete(Path.Combine(targetDir, "Welnenix.Zenvatro.Installer.log"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// These overrides only forward to the base methods, which raise the matching installer
        /// events.
        /// </summary>
        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);
        }

        protected override void OnAfterRollback(IDictionary savedState)
        {
            base.OnAfterRollback(savedState);
        }

        protected override void OnAfterUninstall(IDictionary savedState)
        {
            base.OnAfterUninstall(savedState);
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            base.OnBeforeInstall(savedState);
        }

        protected override void OnBeforeRollback(IDictionary savedState)
        {
            base.OnBeforeRollback(savedState);
        }

        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            base.OnBeforeUninstall(savedState);
        }

        protected override void OnCommitted(IDictionary savedState)
        {
            base.OnCommitted(savedState);
        }

        protected override void OnCommitting(IDictionary savedState)
        {
            base.OnCommitting(savedState);
        }

        /// <summary>
        /// The component container is disposed only when managed resources are being released and
        /// it exists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Has an empty body, so the constructor performs no other setup.
        /// </summary>
        private void InitializeComponent()
        {
        }
    }
}
