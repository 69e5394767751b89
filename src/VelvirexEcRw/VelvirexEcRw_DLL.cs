/*
 * Reads and writes single bytes of an embedded controller through raw port I/O from inpout32.dll.
 * Each access sends a command byte to the command port, then the address (and for writes the
 * value) to the data port. Before each step it polls the status byte until the controller is
 * ready. Timeouts become a fallback return value plus a message in Err.
 */
using System;
using System.Runtime.InteropServices;
namespace QuanoLia
{
    public class VelvirexEcRw
    {
        /// <summary>
        /// Number of status reads before giving up, not milliseconds.
        /// </summary>
        public const uint OEMEC_TIME_OUT = 1000;
        public const uint EC_DATA = 104;
        public const uint EC_COMMAND = 108;
        //Used inpout32.dll 
        [DllImport("inpout32.dll", EntryPoint = "IsInpOutDriverOpen")]
        public static extern uint isInpOutDriverOpen();
        [DllImport("inpout32.dll", EntryPoint = "Out32")]
        public static extern void Out32(uint PortAddress, uint Data);
        [DllImport("inpout32.dll", EntryPoint = "Inp32")]
        public static extern byte Inp32(uint PortAddress);
        public bool IsInpOutDriverOpen { get; set; }
        public string Err { get; set; }

        private void WaitECInputBufferEmpty()
        {
            // Starts as full, and the do-while reads the status at least once anyway.
            int Data = 0x02;
            int count = 0;
            do
            {
                // Bit 1 set means the controller has not yet taken the last byte.
                Data = (Inp32(EC_COMMAND) & 0x02);
                count++;
            } while (Data == 0x02 && count < OEMEC_TIME_OUT);
            if (Data == 0x02)
                throw new TimeoutException("EC input buffer stays full");
        }

        private void WaitECOutputBufferFull()
        {
            int Data = 0x02;
            int count = 0;
            do
            {
                // Bit 0 set means a result byte is waiting on the data port.
                Data = (Inp32(EC_COMMAND) & 0x01);
                count++;
            } while (Data == 0 && count < OEMEC_TIME_OUT);
            if (Data == 0)
                throw new TimeoutException("EC output buffer stays empty");
        }

        public byte Ec_Read(byte Address)
        {
            try
            {
                WaitECInputBufferEmpty();
                Out32(EC_COMMAND, 0x80);
                WaitECInputBufferEmpty();
                Out32(EC_DATA, Address);
                WaitECOutputBufferFull();
                return Inp32(EC_DATA);
            }
            catch (Exception ex)
            {
                Err = ex.Message;
                // A real 0xFF byte looks the same as this result, so callers check Err to tell
                // them apart.
                return 0xFF;
            }
        }

        public bool Ec_Wrtie(byte Address, byte Data)
        {
            try
            {
                WaitECInputBufferEmpty();
                Out32(EC_COMMAND, (uint)EC_COMMAND_WRITE);
                WaitECInputBufferEmpty();
                Out32(EC_DATA, Address);
                WaitECInputBufferEmpty();
                Out32(EC_DATA, Data);
                // Nothing waits after the last byte, so true only means all three bytes were sent.
                return true;
            }
            catch (Exception ex)
            {
                Err = ex.Message;
                return false;
            }
        }


        public byte EcReadByte(byte addr) => Ec_Read(addr);
        public bool EcWriteByte(byte addr,byte Value) => Ec_Wrtie(addr, Value);

        public short PORT_INDEX { get; } = 0x66;
        public short EC_COMMAND_WRITE { get; } = 0x81;
        public short PORT_DATA { get; } = 0x62;
    }
}
