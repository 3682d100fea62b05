/*
 * Runs the built WiiSpeakTest program as a child process and checks what it prints while it talks
 * to the stub Wii Speak. Start can put a firmware file in a new temporary working directory before
 * launch. The success test reads output until nine Reply lines arrive, keeps the first Packet
 * line, then kills the program. The failure test reads to the end of output or the first packet,
 * and requires that the program exited on its own after printing the expected error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace WiiSpeakTest.Tests
{
    public class ProgramTests
    {
        // Starts the built program as its user does, in a new working directory, with standard input closed.
        private static Process Start(byte[] firmware)
        {
            string workDir = Directory.CreateTempSubdirectory().FullName;
            if (firmware != null)
                File.WriteAllBytes(Path.Combine(workDir, "Firmware-WiiSpeak.bin"), firmware);
            var startInfo = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "WiiSpeakTest.dll"))
            {
                WorkingDirectory = workDir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            Process process = Process.Start(startInfo);
            // Closing input gives the program end of input, so a read of standard input does not
            // wait.
            process.StandardInput.Close();
            return process;
        }

        [Fact]
        public void UploadsFirmwareReadsBackCommandsAndStreams()
        {
            // Three chunks, the last one partial.
            using Process process = Start(new byte[3000]);
            var replies = new List<string>();
            string packet = null;
            string line;
            // The count bound stops reading once nine replies are in, and ??= keeps only the first
            // packet line.
            while (replies.Count < 9 && (line = process.StandardOutput.ReadLine()) != null)
            {
                if (line.StartsWith("Reply"))
                    replies.Add(line);
                else if (line.StartsWith("Packet: "))
                    packet ??= line;
            }
            process.Kill();

            Assert.Equal(new[]
            {
                "Reply: 00",
                "Reply (expecting 01): 01",
                "Reply: 00",
                "Reply (expecting 00): 00",
                "Reply (expecting 01): 01",
                "Reply (expecting repeat): 9A-02-00-00-00-00-00-00-00-00",
                "Reply (expecting repeat): 9A-03-00-00-00-00-00-00-00-01",
                "Reply (expecting repeat): 9A-00-00-01-00-00-00-00-00-02",
                "Reply (expecting repeat): 9A-0C-00-00-00-00-00-00-00-03"
            }, replies);
            // The stub's microphone ramp starts at zero, so the first 256-byte packet should hold
            // bytes 00 through FF.
            byte[] ramp = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            Assert.Equal("Packet: " + BitConverter.ToString(ramp), packet);
        }

        [Theory]
        [InlineData(null, "FileNotFoundException.*Firmware-WiiSpeak.bin")]
        // Past the stand-in's 64 KiB, the last chunk times out.
        [InlineData(0x10000 + 1, "Firmware upload failed: IoTimedOut")]
        public void PrintsFirmwareErrorAndEnds(int? firmwareLength, string error)
        {
            using Process process = Start(firmwareLength.HasValue ? new byte[firmwareLength.Value] : null);
            string output = "";
            string line;
            // Up to the end, or to a packet, which must not come after a firmware error.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("Packet: "))
                output += line + "\n";
            // A Packet line leaves line non-null, so ended is false; at end of output the program
            // gets ten seconds to exit.
            bool ended = line == null && process.WaitForExit(10000);
            if (!process.HasExited)
                process.Kill();

            Assert.True(ended);
            // The pattern is a regular expression, so its dots match any character.
            Assert.Matches(error, output);
        }
    }
}
