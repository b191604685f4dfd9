// Stand-in for the client program (LolBoxClient.exe), which is not part of this project:
// it appends a line to LolBoxClient.log beside it to show that it was started, and does nothing more.
using System;
using System.IO;

static class Program
{
    static void Main()
    {
        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LolBoxClient.log"), DateTime.Now + " started" + Environment.NewLine);
    }
}
