/*
 * Process host that logs each state change of its process and, on launch, opens a documentation
 * target chosen from the launch arguments. LaunchAsync first checks LaunchCheck and requires a
 * start configuration. It then builds a Process from that configuration with exit events enabled
 * and hands the start arguments to HelpClicked. HelpClicked prefers the online page when wininet
 * reports it reachable. Otherwise it falls back to a local PDF found by searching upward from the
 * working directory.
 */
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Components.UI.Controls;
using Microsoft.Extensions.Logging;
using Web.TORRALIX.Common.Logging;

namespace Application.TORRALIX.Common
{
    public class TORRALIXLauncherService : ProcessHost
    {
        [DllImport("wininet.dll", CharSet = CharSet.Unicode)]
        internal static extern bool InternetCheckConnection(string lpszUrl, int dwFlags, int dwReserved);

        private readonly EventId m_eventId;

        public TORRALIXLauncherService(ILogger<TORRALIXLauncherService> logger, string processName, params string[] args)
            : base(processName, logger, args)
        {
            m_eventId = new EventId((int)LogType.Process, ProcessName);

            // WhenAnyValue emits the current state on subscription, so the initial state is logged
            // as well as each later change; the subscription is registered with this host's
            // disposables.
            this.WhenAnyValue(x => x.ProcessState).Subscribe(x =>
             {
                 logger.LogInformation(m_eventId, $"[{ProcessName}] {x}");
             }).AddToDisposables(this);
        }

        public override async Task LaunchAsync(params string[] args)
        {
            if (!LaunchCheck(args))
            {
                return;
            }

            if (m_startInfo == null)
            {
                throw new InvalidOperationException("m_startInfo cannot be null.");
            }

            m_process = new Process()
            {
                StartInfo = m_startInfo,
                EnableRaisingEvents = true
            };

            HelpClicked(m_startInfo.Arguments);

            // Awaiting an already completed task makes the method finish synchronously.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Checks the relative path against the working directory and then each parent in turn,
        /// returning the first full path that exists. It returns an empty string once the root,
        /// which has no parent, ends the walk.
        /// </summary>
        private static string FindFileRecursively(string relativePath)
        {
            string currentDirectory = Directory.GetCurrentDirectory();
            while (!string.IsNullOrEmpty(currentDirectory))
            {
                string filePath = Path.Combine(currentDirectory, relativePath);
                if (File.Exists(filePath))
                {
                    return filePath;
                }
                currentDirectory = Directory.GetParent(currentDirectory)?.FullName ?? "";
            }

            return "";
        }

        private void HelpClicked(string doc_link)
        {
            string uri = @"https://docs.torralix.video/all/using-torralix/torralix-tools/";
            string pdf = FindFileRecursively(@"TORRALIX Launcher\TORRALIX Tools for Windows.pdf");
            string help = "";

            Dictionary<string, string> doc_urls = new()
            {
                {"TORRALIXBridgeLearnButton", "torralix-tools-for-windows/bridge" },
                {"TORRALIXDiscoveryLearnButton", "torralix-tools-for-windows/discovery-server" }
            };

            // Only the first key found in the argument string adds its path segment to the base
            // address.
            foreach (var entry in doc_urls)
            {
                if (doc_link.Contains(entry.Key))
                {
                    uri += entry.Value;
                    break;
                }
            }

            // An argument containing a full address replaces the built address entirely, even
            // after a key matched.
            if (doc_link.Contains(@"http"))
            {
                uri = doc_link;
            }

            try
            {
                // When the address is unreachable and no PDF was found, help stays empty and the
                // start below fails. The catch ignores that error and any other, so the method
                // returns normally.
                bool connectionAvailable = InternetCheckConnection(uri, 1, 0);
                if (connectionAvailable)
                {
                    help = uri;
                }
                else if (ControlsHelper.IsNOTNullOrEmptyOrEmptySpace(pdf))
                {
                    help = pdf;
                }

                Process.Start(new ProcessStartInfo
                {
                    FileName = help,
                    UseShellExecute = true,
                });
            }
            catch (Exception)
            { }
        }
    }
}
