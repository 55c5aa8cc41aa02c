/*
 * Removes the companion's window and checks both outcomes of a settings command. With the
 * companion's folder listed under App Paths, the command brings no dialog and its message still
 * arrives; without it, one dialog tells the user to install and no window appears.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace MineBex
{
    /// <summary>
    /// SITSendMessage starts the companion program when its window is missing.
    /// </summary>
    public class CompanionTests : HostTest
    {
        private const string AppPaths = @"SOFTWARE\IxleTro Security\Paths\App Paths";

        [Fact]
        public void ACommandStartsTheInstalledCompanionWhoseWindowThenReceivesIt()
        {
            File.Delete(Companion);
            Registry.LocalMachine.CreateSubKey(AppPaths).SetValue("IxleTro E-mail Shredder", AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));

            Assert.Empty(Answering("OK", () => SITSendMessage.GetInstance().ID_APP_SETTINGS()));
            Assert.Equal(new[] { "36504 0 0" }, Messages);
        }

        [Fact]
        public void ACommandWithoutTheCompanionInstalledTellsTheUserToInstallIt()
        {
            File.Delete(Companion);
            // Passing false stops DeleteSubKey from throwing when the key is already gone.
            Registry.LocalMachine.DeleteSubKey(AppPaths, false);

            Assert.StartsWith("You need to install", Assert.Single(Answering("OK", () => SITSendMessage.GetInstance().ID_APP_SETTINGS())));
            Assert.False(File.Exists(Companion));
        }
    }
}
