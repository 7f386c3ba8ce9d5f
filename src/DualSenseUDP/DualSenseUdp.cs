/*
 * Runs a UDP listener that turns each datagram into a trigger packet for one registered listener,
 * plus a once-a-second watcher that starts or stops a companion executable for whichever supported
 * game it finds running. EnableDualSense starts both from a short-lived thread. Each loop runs
 * until its first await and then usually resumes on thread-pool threads. Both loops share the
 * static kill flag. The watcher's three Check methods share hasGameRunning, currntGame and
 * gameModProc, so only one game is tracked at a time.
 */
using DualSenseResource;
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DualSenseUDP
{
    public class DualSenseUdp
    {
        /// <summary>
        /// Both loops read this flag. The listener checks it only between datagrams, so a pending
        /// receive keeps the socket open until one more datagram arrives and is delivered.
        /// </summary>
        public static bool kill = false;
        /// <summary>
        /// The companion started for the tracked game. It is replaced on each relaunch and killed
        /// when that game stops or kill is set.
        /// </summary>
        private static Process gameModProc;

        /// <summary>
        /// Set and cleared together with currntGame: it is true exactly when currntGame names a
        /// game.
        /// </summary>
        private static bool hasGameRunning = false;

        private static int currntGame = GameConstance.GAME_NONE;
     
        public static TriggerValueListener triggerValueListener; 

        public static UdpClient udpClient;

        public static void EnableDualSense(int portNumber,TriggerValueListener listener)
        {
            // Any listener already set, whether here or through setListenner, means the loops are
            // not started again.
            if (triggerValueListener != null) {
                return;
            }

            if (triggerValueListener == null) {
                triggerValueListener = listener;
				// StartListen's task is not awaited, so its exceptions are handled only by its own
				// catch. The thread itself ends once both loops reach their first await.
				new Thread(() =>
				{
					StartListen(portNumber);
					CheckGameRunning();
				}).Start();


			}
        }

		/// <summary>
		/// Swaps the listener without touching the loops. The receive loop rereads the field for
		/// each datagram, so the next datagram goes to the new listener.
		/// </summary>
		public static void setListenner(TriggerValueListener listener)
		{
			triggerValueListener = null;
			triggerValueListener = listener;
		}


		/// <summary>
		/// Any exception, such as the port already being in use, is logged and ends the listener,
		/// closing its socket; nothing restarts it.
		/// </summary>
		private static async Task StartListen(int portNumber)
        {
            try
            {
                // An existing client is reused, so portNumber only takes effect when no socket is
                // open.
                if (udpClient == null)
                {
                    udpClient = new UdpClient(portNumber);
                }
                   
                while (true)
                {
                    if (kill) {
                        udpClient.Close();
                        udpClient = null;
                        return;
                    }
            
                    var receivedResults = await udpClient.ReceiveAsync();
                    Packet packet = Triggers.JsonToPacket(Encoding.ASCII.GetString(receivedResults.Buffer));
                    // Copied to a local so that a setListenner call between the null check and the
                    // call cannot leave it null.
                    TriggerValueListener listener = triggerValueListener;
                    if (listener != null)
                        listener.onTriggerValue(packet);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("udp ex:" + e.Message);
                udpClient?.Close();
                udpClient = null;
            }
        }

        /// <summary>
        /// While no game is tracked, it probes Cyberpunk, then Forza, then RDR2, stopping at the
        /// first probe that claims a game. While a game is tracked, only that game's check runs.
        /// </summary>
        private static async void CheckGameRunning()
        {
            while (true)
            {
                // A tracked game's check runs once more after kill, so its companion is killed.
                if (kill && currntGame == GameConstance.GAME_NONE) {
                    break;
                }
                if (currntGame == GameConstance.GAME_NONE)
                {
                    CheckCyberpunk();
                    if (currntGame == GameConstance.GAME_NONE)
                    {
                        CheckForza();
                    }
                    if (currntGame == GameConstance.GAME_NONE)
                    {
                        CheckRDR2();
                    }
                }
                else if (currntGame == GameConstance.GAME_CYBERPUNK)
                {
                    CheckCyberpunk();
                }
                else if (currntGame == GameConstance.GAME_FORZA)
                {
                    CheckForza();
                }
                else if (currntGame == GameConstance.GAME_RDR2)
                {
                    CheckRDR2();
                }
                await Task.Delay(1000);
            }
        }

        private static void SetKill()
        {
            kill = true;
        }

        /// <summary>
        /// Untracked: a running game whose companion is not running becomes tracked, and its
        /// companion is started. A game whose companion is already running stays untracked, so this
        /// code neither restarts nor kills that companion. Tracked: if the game exits or kill is
        /// set, the game is untracked and gameModProc is killed; otherwise a missing companion is
        /// started again.
        /// </summary>
        private static void CheckCyberpunk()
        {
            bool isCyberpunkRunning = GameUtils.IsCyberpunkRunning();
            bool isCyberpunkModRunning = GameUtils.IsCyberpunkModRunning();
            if (!hasGameRunning)
            {
                if (isCyberpunkRunning && !isCyberpunkModRunning)
                {
                    hasGameRunning = true;
                    currntGame = GameConstance.GAME_CYBERPUNK;
                    gameModProc = GameUtils.StartGameMod(GameUtils.GetGameFolder(GameConstance.GAME_CYBERPUNK) + "\\bin\\x64\\plugins\\cyber_engine_tweaks\\mods\\DualSense Support" + "\\config\\CyberpunkUDP.exe", true);
                }
            }
            else
            {
                if (!isCyberpunkRunning||kill)
                {
                    hasGameRunning = false;
                    currntGame = GameConstance.GAME_NONE;
                    if (gameModProc != null)
                    {
                        try
                        {
                            // Kill failures, such as for a process that already exited or never
                            // started, are swallowed.
                            gameModProc.Kill();
                        }
                        catch (Exception e)
                        {
                        }

                    }
                }
                else
                {
                    if (!isCyberpunkModRunning)
                    {
                        gameModProc = GameUtils.StartGameMod(GameUtils.GetGameFolder(GameConstance.GAME_CYBERPUNK) + "\\bin\\x64\\plugins\\cyber_engine_tweaks\\mods\\DualSense Support" + "\\config\\CyberpunkUDP.exe", true);
                    }
                }
            }
        }

        /// <summary>
        /// Same state machine as CheckCyberpunk. GetGameFolder returns the Forza folder with a
        /// trailing backslash, so the file name is appended directly.
        /// </summary>
        private static void CheckForza()
        {
            bool isGameRunning = GameUtils.IsForzaRunning();
            bool isGameModRunning = GameUtils.IsForzaModRunning();
            if (!hasGameRunning)
            {
                if (isGameRunning && !isGameModRunning)
                {
                    hasGameRunning = true;
                    currntGame = GameConstance.GAME_FORZA;
                    gameModProc = GameUtils.StartGameMod(GameUtils.GetGameFolder(GameConstance.GAME_FORZA) + "ForzaDualSense.exe", true);
                }
            }
            else{
                if (!isGameRunning || kill){
                    hasGameRunning = false;
                    currntGame = GameConstance.GAME_NONE;
                    if (gameModProc != null)
                    {
                        try
                        {
                            gameModProc.Kill();
                        }
                        catch (Exception e)
                        {
                        }
                    }
                }
                else
                {
                    if (!isGameModRunning)
                    {
                        gameModProc = GameUtils.StartGameMod(GameUtils.GetGameFolder(GameConstance.GAME_FORZA) + "ForzaDualSense.exe", true);
                    }
                }
            }
        }

        /// <summary>
        /// Same state machine as CheckCyberpunk, with the companion in the game folder's DualSense
        /// subfolder.
        /// </summary>
        private static void CheckRDR2()
        {
            bool isGameRunning = GameUtils.IsRDR2Running();
            bool isGameModRunning = GameUtils.IsRDR2ModRunning();
            if (!hasGameRunning){
                if (isGameRunning && !isGameModRunning){
                    hasGameRunning = true;
                    currntGame = GameConstance.GAME_RDR2;
                    gameModProc = GameUtils.StartGameMod(GameUtils.GetGameFolder(GameConstance.GAME_RDR2) + "\\DualSense\\RDR2Udp.exe", true);
                }
            }
            else
            {
                if (!isGameRunning || kill){
                    hasGameRunning = false;
                    currntGame = GameConstance.GAME_NONE;
                    if (gameModProc != null){
                        try{
                            gameModProc.Kill();
                        }
                        catch (Exception e){
                        }
                    }
                }
                else
                {
                    if (!isGameModRunning){
                        gameModProc = GameUtils.StartGameMod(GameUtils.GetGameFolder(GameConstance.GAME_RDR2) + "\\DualSense\\RDR2Udp.exe", true);
                    }
                }
            }
        }

  

        /// <summary>
        /// onTriggerValue runs once per datagram, on whichever thread resumes the receive loop.
        /// </summary>
        public interface TriggerValueListener
        {
            void onTriggerValue(Packet packet);
        }

    }
}
