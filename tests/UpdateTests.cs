/*
 * Tests update checking and installing against a Python static HTTP server that serves a stub
 * update folder. It also checks the message shown when no update server answers. The main test
 * waits for the server to listen, starts the program pointed at it, and records state changes. It
 * then checks, downloads, checks again, and switches channel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Quabevex.PrivateServer.Tests;

public class UpdateTests : ProgramTest
{
    [Fact]
    public async Task UpdateNowInstallsTheChannelsPackage()
    {
        // Python's http.server serves the stubs/update-server folder, four levels above the test
        // output directory, on a free loopback port.
        var updatePort = FreePort();
        using var updateServer = Process.Start("python3",
            $"-m http.server --bind 127.0.0.1 {updatePort} --directory {Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/update-server"))}");
        try
        {
            // Starting the process returns before the server listens, so this polls every 100 ms
            // until a connection succeeds, with no upper bound.
            while (!await Connects(updatePort))
            {
                await Task.Delay(100);
            }
            var program = StartProgram($"http://127.0.0.1:{updatePort}");
            var states = new List<ServerState>();
            // Each change event appends the current state, so the assertion below checks both
            // which states occurred and their order.
            program.Host.StateChanged += () => states.Add(program.Host.State);

            await program.Settings.CheckUpdate();
            Assert.Equal("Version 1.0.0 is available.", program.Settings.UpdateStatus);
            Assert.True(program.Settings.AllowDownloadUpdate);

            await program.Settings.DownloadUpdate();
            Assert.Equal(new[] { ServerState.Updating, ServerState.Started }, states);
            // The story now comes from the installed package, not from an empty data folder.
            Assert.Equal("むかしむかし、ある村に。\n", (await Get("story.txt")).Body);

            await program.Settings.CheckUpdate();
            Assert.Equal("The installed version is current.", program.Settings.UpdateStatus);
            Assert.False(program.Settings.AllowDownloadUpdate);

            // Index 1 is the second channel, where a newer beta is offered.
            program.Settings.UpdateChannelSelected = 1;
            await program.Settings.CheckUpdate();
            Assert.Equal("Version 1.1.0-beta is available.", program.Settings.UpdateStatus);
        }
        finally
        {
            // Killing the whole process tree keeps the Python server from outliving the test, even
            // on failure.
            updateServer.Kill(entireProcessTree: true);
        }
    }

    [Fact]
    public async Task StartCheckSaysUnreachableServer()
    {
        var settings = StartProgram(autoCheckUpdate: true).Settings;

        // The check runs by itself at start; this waits up to 50 times 100 ms, about five seconds,
        // for a non-empty status.
        for (var i = 0; i < 50 && settings.UpdateStatus == ""; i++)
        {
            await Task.Delay(100);
        }

        Assert.Equal("The update server could not be reached.", settings.UpdateStatus);
        Assert.False(settings.AllowDownloadUpdate);
        Assert.True(settings.AllowCheckUpdate);
    }

    /// <summary>
    /// Readiness probe: true once a TCP connect to the loopback port succeeds, false when it throws
    /// SocketException.
    /// </summary>
    private static async Task<bool> Connects(int port)
    {
        try
        {
            using var client = new TcpClient();
            await client.ConnectAsync("127.0.0.1", port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }
}
