/*
 * Static bridge that lets test scripts read and write byte registers, lock and unlock a shared
 * mutex, print and sleep, through delegates and events supplied by the host. Init must run before
 * any register or lock call, because those calls invoke the stored delegates directly. Print and
 * Println do nothing when there is no subscriber, and Delay blocks the calling thread.
 */
using System;

namespace Verification.Model.TestScript
{
    public class API
    {
        public static event Action<string> PrintEvent;
        public static event Action<string> PrintlnEvent;

        private static Func<byte, byte> read;
        private static Action<byte, byte> write;
        private static Action mutexLock;
        private static Action mutexUnlock;

        public static void Init(Func<byte, byte> read, Action<byte, byte> write, Action mutexLock, Action mutexUnlock)
        {
            API.read = read;
            API.write = write;
            API.mutexLock = mutexLock;
            API.mutexUnlock = mutexUnlock;
        }

        public static byte ReadRegister(byte address) => read(address);
        public static void WriteRegister(byte address, byte value) => write(address, value);
        public static void Lock() => mutexLock();
        public static void Unlock() => mutexUnlock();

        public static void Print(string msg)
        {
            PrintEvent?.Invoke(msg);
        }

        public static void Println(string msg)
        {
            PrintlnEvent?.Invoke(msg);
        }

        public static void Delay(int ms) => System.Threading.Thread.Sleep(ms);
    }
}
