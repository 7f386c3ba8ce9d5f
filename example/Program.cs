using DualSenseResource;
using System;
using System.Threading;

namespace DualSenseUDP.Example
{
    /// <summary>
    /// Does the host app's part: prints the game folders found, then hands the packets received on
    /// the port given (7878 when none) to a listener that prints them, until Enter is pressed or
    /// standard input ends.
    /// </summary>
    public class Program : DualSenseUdp.TriggerValueListener
    {
        public static void Main(string[] args)
        {
            Console.WriteLine("Cyberpunk folder: " + GameUtils.GetGameFolder(GameConstance.GAME_CYBERPUNK));
            Console.WriteLine("Forza folder: " + GameUtils.GetGameFolder(GameConstance.GAME_FORZA));
            Console.WriteLine("RDR2 folder: " + GameUtils.GetGameFolder(GameConstance.GAME_RDR2));
            DualSenseUdp.EnableDualSense(args.Length > 0 ? int.Parse(args[0]) : 7878, new Program());
            Console.ReadLine();
            DualSenseUdp.kill = true;
            // The watcher kills a tracked game's companion at its next check, within a second.
            Thread.Sleep(1500);
        }

        public void onTriggerValue(Packet packet)
        {
            foreach (Instruction instruction in packet.instructions)
            {
                Console.WriteLine("instruction type " + instruction.type + ", parameters: " + string.Join(", ", instruction.parameters));
            }
        }
    }
}
