using System;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Starts the game and reads one command a line from standard input until it ends or the game
    /// quits.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Host.Start();
            string line;
            while (!Engine.quit && (line = Console.ReadLine()) != null)
            {
                string output = Host.Run(line);
                if (output != null) Console.WriteLine(output);
            }
            if (!Engine.quit) Application.Quit();
        }
    }
}
