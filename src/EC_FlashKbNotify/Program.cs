/*
 * Parses two 0x-prefixed hexadecimal arguments into an address byte and a data byte, then writes
 * the data to that address with EcWriteByte. A failed write is retried once after a 500 ms pause.
 * If the retry also fails, an error is printed and the program waits for a key press.
 */
using System;
using System.Globalization;
using QuanoLia;

namespace EcFlashNotify
{
    class Program
    {
        static void Main(string[] args)
        {
            VelvirexEcRw ec = new VelvirexEcRw();
            
            if(args.Length != 2)
            {
                System.Console.WriteLine("Please pass in two hexadecimal integer arguments");
                return;
            }


            if( !(args[0].StartsWith("0x") || args[0].StartsWith("0X")))
            {
                System.Console.WriteLine("The first argument should start with '0x' or '0X' to indicate a hexadecimal number");
                return;
            }

            if( !(args[1].StartsWith("0x") || args[1].StartsWith("0X")))
            {
                System.Console.WriteLine("The second argument should start with '0x' or '0X' to indicate a hexadecimal number");
                return;
            }


            var firstNum = args[0].Substring(2);
            // The prefix is stripped first because NumberStyles.HexNumber does not accept "0x".
            // Digits that overflow int make the parse fail.
            var isParsed = int.TryParse(firstNum, NumberStyles.HexNumber, null, out int tempInt);
            
            if (!isParsed)
            {
                System.Console.WriteLine("The first argument is not a valid hexadecimal integer");
                return;
            }
            // Only the low 8 bits are kept, so 0x1A5 becomes address 0xA5.
            byte addr = (byte)(tempInt & 0xFF);
            

            var secondNum = args[1].Substring(2);
            isParsed = int.TryParse(secondNum, NumberStyles.HexNumber, null, out tempInt);

            if (!isParsed)
            {
                System.Console.WriteLine("The second argument is not a valid hexadecimal integer");
                return;
            }
            byte data = (byte)(tempInt & 0xFF);


            var isWriteOk = ec.EcWriteByte(addr, data);
            if (isWriteOk == false)
            {
                // The single retry after the pause covers a transient write failure.
                Program.Delay(500);
                isWriteOk = ec.EcWriteByte(addr, data);
                if (isWriteOk == false)
                {
                    System.Console.WriteLine("Communicate with EC fail! , try a again!");
                    System.Console.ReadKey();
                }
            }
        }

        public static void Delay(int milliSecond)
        {
            // Polls in 5 ms sleeps until the tick difference reaches milliSecond, so the wait can
            // overshoot by about one step.
            int start = Environment.TickCount;
            while (Math.Abs(Environment.TickCount - start) < milliSecond)
            {
                System.Threading.Thread.Sleep(5);
            }
        }

    }
}
