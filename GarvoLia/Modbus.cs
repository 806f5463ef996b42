using System;
using System.Linq;
using System.Net.Sockets;


namespace GarvoLia
{
    // --------------------------------------------------------------
    public class Modbus
    {
        /// <summary>
        /// Milliseconds. Shared static value used as the default send and receive timeout for all
        /// calls.
        /// </summary>
        public static int _timeout = 5000;

        /// <summary>
        /// Standard Modbus/TCP port.
        /// </summary>
        public static int Port { get { return 502; } }
        /// <summary>
        /// Register limits per request: 125 for function 3 reads and 123 for multiple-register
        /// writes. 121 is kept for the combined read/write.
        /// </summary>
        public static int MODBUS_MAX_READ_REGISTERS { get { return 125; } }
        public static int MODBUS_MAX_WRITE_REGISTERS { get { return 123; } }
        public static int MODBUS_MAX_RW_WRITE_REGISTERS { get { return 121; } }


        public static ushort LOBYTE(ushort l) { return (ushort)(l & 0xff); }
        public static ushort HIBYTE(ushort l) { return (ushort)(l >> 8); }
        public static ushort LOWORD(uint l) { return (ushort)(l & 0xffff); }
        public static ushort HIWORD(uint l) { return (ushort)(l >> 16); }


        /// <summary>
        /// FormatModbusRequest: 

        ///  Formats a Modbus request into proper byte array format.

        /// NOTE: RegisterName and Data parameters are assumed to be in HostByteOrder
        ///       (ie they are still to be byte-reversed because Modbus expects these items in
        ///        Big-Endian / Network Byte Order.)
        /// 
        /// NOTE: message length denotes how many bytes follow the length byte
        /// 
        /// </summary>
        /// <param name="TransactionID"></param>
        /// <param name="ProtocolID"></param>
        /// <param name="MessageLength"></param>
        /// <param name="UnitID"></param>
        /// <param name="FunctionCode"></param>
        /// <param name="RegisterName"></param>
        /// <param name="DataHi"></param>
        /// <param name="DataLo"></param>
        /// <returns></returns>
        public static byte[] FormatModbusRequest(ushort TransactionID, ushort ProtocolID, ushort MessageLength, byte UnitID, byte FunctionCode,
                                                    int RegisterName, byte DataHi, byte DataLo)
        {

            // Builds a 12-byte MBAP header plus PDU for most function codes. Function code 20 gets
            // a fixed 16-byte layout. For an unsupported code the result is still the 12-byte
            // frame.
            byte[] aMessage = null;

            byte messageCountWords = 7;
            byte messageCountBytes = 6;
            byte SubFunctionCode = 0;
            byte WordOffset = 0x14;
            byte MessageSize11 = 0;
            byte MessageSize12 = 0x8;

            // Big-endian throughout, e.g. register 0x1234 becomes bytes 0x12, 0x34.
            if (FunctionCode != 20)
            {
                aMessage = new byte[]
                    {
	                    (byte)HIBYTE(TransactionID),			 // byte 0 Transaction Number HIGH
	                    (byte)LOBYTE(TransactionID),			 // byte 1 Transaction Number LOW
	                    (byte)HIBYTE(ProtocolID),  			 // byte 2 Always 0
	                    (byte)LOBYTE(ProtocolID),  			 // byte 3 Always 0
	                    (byte)HIBYTE(MessageLength),			 // byte 4 Length HIGH
	                    (byte)LOBYTE(MessageLength),			 // byte 5 Length LOW
	                    UnitID,							 // byte 6 Unit ID
	                    FunctionCode,					 // byte 7 Function Code

	                    (byte)HIBYTE((ushort)RegisterName),	 // byte 8 Write HIGH
	                    (byte)LOBYTE((ushort)RegisterName),	 // byte 9 Write LOW

	                    DataHi,			                 // byte 10 Data HIGH
	                    DataLo			                 // byte 11 Data LOW
                    };
            }

            if (FunctionCode == 20)
            {

                aMessage = new byte[]
                    {
	                    (byte)HIBYTE(TransactionID),			 // byte 0 Transaction Number HIGH
	                    (byte)LOBYTE(TransactionID),			 // byte 1 Transaction Number LOW
	                    (byte)HIBYTE(ProtocolID),  			 // byte 2 Always 0
	                    (byte)LOBYTE(ProtocolID),  			 // byte 3 Always 0
	                    (byte)HIBYTE(MessageLength),			 // byte 4 Length HIGH
	                    (byte)LOBYTE(MessageLength),			 // byte 5 Length LOW
	                    UnitID,							 // byte 6 Unit ID
	                    FunctionCode,					 // byte 7 Function Code

	                    messageCountWords,				 // byte 8 message count words
	                    messageCountBytes,			     // byte 9 message count bytes
	                    SubFunctionCode,				 // byte 10 sub-function
	                    WordOffset,						 // byte 11 word offset

	                    (byte)HIBYTE((ushort)RegisterName),	 // byte 12 start of packet checksum
	                    (byte)LOBYTE((ushort)RegisterName),	 //byte 13

                        MessageSize11,					 //byte 14
                        MessageSize12					 //byte 15
                    };

            }
            return aMessage;
        }


        /// <summary>
        /// Read a 16-bit register.
        /// Result is in host order.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="RegisterName"></param>
        /// <returns></returns>
        public static ushort ReadRegisterUInt16(Socket s, int RegisterName)
        {
            int err = -1;
            return ReadRegisterUInt16(s, RegisterName, ref err);
        }
        public static ushort ReadRegisterUInt16(Socket s, int RegisterName, ref int Err)
        {
            // Err stays -1 unless an 11-byte reply arrives. A return value of 0 is ambiguous
            // without Err.
            Err = -1;
            if (s == null) return 0;

            ushort retVal = 0;

            // Callers pass 1-based register names, and the wire address is 0-based: register 1 is
            // sent as address 0.
            RegisterName--;
            ushort TransactionID = 1;
            ushort ProtocolID = 0;
            // 6 counts the unit id, function code, address and quantity bytes that follow the
            // length field.
            ushort MessageLength = 6;
            byte UnitID = 1;
            byte FunctionCode = 3;	// read holding/write multiple registers

            // Transmit request.
            byte[] Request = FormatModbusRequest(TransactionID, ProtocolID, MessageLength, UnitID, FunctionCode, RegisterName,
                                                    0, 1);


            // Receive response.
            byte[] aResponse = new byte[256];
            int Count = 0;


            try
            {
                s.SendTimeout = _timeout;
                s.Send(Request, Request.Length, SocketFlags.None);
                s.ReceiveTimeout = _timeout;
                Count = s.Receive(aResponse, aResponse.Length, SocketFlags.None);
            }
            catch (System.Exception)
            {
                return 0;
            }

            // One register gives an 11-byte reply: a 7-byte header, function code, byte count and
            // two data bytes. Data is at bytes 9 and 10.
            if (Count == 0x0B)
            {
                uint hi = aResponse[9];
                ushort lo = aResponse[10];
                retVal = (ushort)((hi << 8) | lo);

                Err = 0;
            }

            return retVal;
        }


        /// <summary>
        /// 
        /// Read up to 125 registers.
        /// 
        /// Read X registers from the remote device. The function will return an array
        /// of ushorts that can be passed to the device class to populate variables.
        /// 
        /// NOTE: the byte order is preserved as indicated in the Modbus specs.
        /// It is left to the user to decide whether to reverse the order of bytes.
        /// 
        /// Connection requirements: Port 502
        ///
        /// </summary>
        /// <param name="s">TCP/IP Socket connection</param>
        /// <param name="RegisterName">Modbus data point name (1-9999, inclusive)</param>
        /// <param name="NumberOfRegisters">1 thru 125 registers</param>
        /// <returns></returns>
        public static ushort[] ReadRegisters(Socket s, int RegisterName, byte NumberOfRegisters)
        {
            return ReadRegisters(s, RegisterName, NumberOfRegisters, _timeout);
        }
        /// <summary>
        /// Returns null for a null socket, a count outside 1..125, a send/receive error, or a reply
        /// too short to hold the registers asked for (an exception reply is 9 bytes).
        /// </summary>
        public static ushort[] ReadRegisters(Socket s, int RegisterName, byte NumberOfRegisters, int timeout)
        {
            if (s == null) return null;

            if (NumberOfRegisters > MODBUS_MAX_READ_REGISTERS || NumberOfRegisters < 1)
                return null;

            RegisterName--;
            ushort TransactionID = 1;
            ushort ProtocolID = 0;
            ushort MessageLength = 6;
            byte UnitID = 1;
            byte FunctionCode = 3;	// read holding/write multiple registers

            // Transmit request.
            byte[] Request = FormatModbusRequest(TransactionID, ProtocolID, MessageLength, UnitID, FunctionCode, RegisterName,
                                                    0, NumberOfRegisters);


            // Receive response.
            byte[] aResponse = new byte[260];
            int Count = 0;

            try
            {
                s.SendTimeout = timeout;
                s.Send(Request, Request.Length, SocketFlags.None);
                s.ReceiveTimeout = timeout;
                Count = s.Receive(aResponse, aResponse.Length, SocketFlags.None);
            }
            catch (System.Exception)
            {
                return null;
            }

            // The reply must hold every register asked for: 9 bytes of header, function code and
            // byte count, then two bytes a register.
            if (Count < 9 + 2 * NumberOfRegisters)
                return null;

            ushort[] Results = new ushort[NumberOfRegisters];

            int i, Offset = 7;
            for (i = 0; i < NumberOfRegisters; i++)
            {
                // Register i sits at 9 + 2i, right after the 7-byte header, the function code and
                // the byte count. For example register 2 is read from bytes 13 and 14.
                Results[i] = (ushort)(((ushort)aResponse[Offset + 2 + (i << 1)] << 8) | aResponse[Offset + 3 + (i << 1)]);
            }

            return Results;
        }

        /// <summary>
        /// Reads a "bit", really a Coil 16-bit value.  This function will not return
        ///   inputs(that are not coils), etc.
        ///   
        /// For some reason the iSCC-6801 does not reply for the 1 - 9999 coil space.
        /// It will reply for 10001 - 19999 coil space.  Don't know why.
        /// 
        /// </summary>
        /// <param name="s"></param>
        /// <param name="RegisterName">1-9999</param>
        /// <returns></returns>
        public static ushort ReadCoilUInt16(Socket s, int RegisterName)
        {
            // Sends function 1 (read coils) for a single coil with transaction id 0x0701 and unit
            // id 1. Returns 0 on a null socket, a failure, or an unexpected length.
            if (s == null) return 0;

            ushort retVal = 0;

            RegisterName--;

            uint hi = HIBYTE((ushort)RegisterName);
            uint lo = LOBYTE((ushort)RegisterName);

            // Bytes: transaction, protocol 0, length 6, unit 1, function 1, address, quantity 1.
            byte[] aRequest = new byte[] { 0x07, 0x01, 0, 0, 0, 0x06, 0x1, 0x1, (byte)hi, (byte)lo, 0, 0x01 };

            // Receive response.
            byte[] aResponse = new byte[256];
            int Count = 0;

            try
            {
                s.SendTimeout = _timeout;
                s.Send(aRequest, aRequest.Length, SocketFlags.None);
                s.ReceiveTimeout = _timeout;
                Count = s.Receive(aResponse, aResponse.Length, SocketFlags.None);
            }
            catch (System.Exception)
            {
                return 0;
            }

            // A single-coil reply is 10 bytes: header, function code, byte count and the coil
            // status byte at 9. Otherwise 0 is returned.
            if (Count == 0x0A)
            {
                retVal = aResponse[9];
            }

            return retVal;
        }

        /// <summary>
        /// Reads a "bit", really a Coil 16-bit value.  This function strictly looks for
        ///    For some reason the iSCC-6801 does not reply for the 1 - 9999 coil space.
        ///    It will reply for 10001 - 19999 coil space.  Don't know why.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="CoilName">10001 - 19999</param>
        /// <returns>Returns the bit representation({0|1})</returns>
        public static byte ReadCoil(Socket s, int CoilName)
        {
            int err = -1;
            return ReadCoil(s, CoilName, ref err);
        }
        /// <summary>
        /// Err is only set on success, so its value on failure is whatever the caller passed in.
        /// The public overload passes -1.
        /// </summary>
        public static byte ReadCoil(Socket s, int CoilName, ref int Err)
        {
            if (s == null) return 0;

            byte retVal = 0;

            CoilName--;

            uint hi = HIBYTE((ushort)CoilName);
            uint lo = LOBYTE((ushort)CoilName);

            byte[] aRequest = new byte[] { 0x07, 0x01, 0, 0, 0, 0x06, 0x1, 0x1, (byte)hi, (byte)lo, 0, 0x01 };

            // Receive response.
            byte[] aResponse = new byte[256];
            int Count = 0;

            try
            {
                s.SendTimeout = _timeout;
                s.Send(aRequest, aRequest.Length, SocketFlags.None);
                s.ReceiveTimeout = _timeout;
                Count = s.Receive(aResponse, aResponse.Length, SocketFlags.None);
            }
            catch (System.Exception)
            {
                return 0;
            }

            // Accepts only a 10-byte reply with length 4, unit 1 and function 1. The coil status
            // byte is at 9, bit 0 for a single coil.
            if (Count == 0x0A && aResponse[5] == 0x04 && aResponse[6] == 0x1 && aResponse[7] == 0x1)
            {
                retVal = aResponse[9];
                Err = 0;
            }

            return retVal;
        }


        public static string WriteCoil(Socket s, int CoilName, int On, bool ignoreReceive)
        {
            int err = -1;
            return WriteCoil(s, CoilName, On, ignoreReceive, ref err);
        }
        /// <summary>
        /// Returns "address:1" when a 12-byte echo reply arrives, "address:0" otherwise, "" when
        /// ignoreReceive is set, or an error text. The returned address is the 0-based wire
        /// address.
        /// </summary>
        public static string WriteCoil(Socket s, int CoilName, int On, bool ignoreReceive, ref int Err)
        {
            Err = -1;
            if (s == null)
                return "WriteRegister: Socket == null ERROR!";

            CoilName--;

            uint hi = HIBYTE((ushort)CoilName);
            uint lo = LOBYTE((ushort)CoilName);


            byte FunctionCode = 5;	// write single coil

            byte val = 0x00;
            //set all bits high or low depending on if the coil we want to affect is high or low.
            if (On != 0)
                val = 0xFF;

            byte[] Request = new byte[] { 0x07, 0x01, 0, 0, 0, 0x06, 0x1, FunctionCode, (byte)hi, (byte)lo, val, 0x00 };


            // Transmit request.
            try
            {
                s.SendTimeout = _timeout;
                s.Send(Request, Request.Length, SocketFlags.None);
            }
            catch
            {
                return "Socket Send Failed!";
            }


            string retVal = "";

            // Receive response.
            if (ignoreReceive == true)
                return retVal;

            byte[] aResponse = new byte[256];
            int Count = 0;

            try
            {
                s.ReceiveTimeout = _timeout;
                Count = s.Receive(aResponse, aResponse.Length, SocketFlags.None);
            }
            catch
            {
                return "Socket Send - receive response Failed!";
            }

            hi = aResponse[8];
            lo = aResponse[9];
            uint RetRegName = (ushort)((hi << 8) | lo);
            retVal = RetRegName.ToString();
            retVal += ":";

            // A single-coil write echoes the request, so success means 12 bytes with length field
            // 6.
            if (Count == 0x0C && aResponse[5] == 0x06)
            {
                retVal += "1";
                Err = 0;
            }
            else
            {
                retVal += "0";
            }

            return retVal;
        }

        /// <summary>
        /// ReadRegisterUInt32
        ///
        /// Reads two registers and returns the uint value.
        /// 
        /// </summary>
        /// <param name="s">TCP/IP Socket connection</param>
        /// <param name="RegisterHighWord">Modbus register name(i.e. ioTSTAT::StatusWord).  This 
        ///                            is one-based and not two-based, so there is no need to
        ///                            decrement.</param>
        /// <param name="RegisterLowWord">Modbus register name of the low word.</param>
        /// <returns>uint value from the device.</returns>
        public static uint ReadRegisterUInt32(Socket s, int RegisterHighWord, int RegisterLowWord)
        {
            int Err = -1;
            return ReadRegisterUInt32(s, RegisterHighWord, RegisterLowWord, ref Err);
        }
        /// <summary>
        /// Two separate function 3 reads. Err is 0 only when both reads succeed.
        /// </summary>
        public static uint ReadRegisterUInt32(Socket s, int RegisterHighWord, int RegisterLowWord, ref int Err)
        {
            Err = -1;
            int ErrHigh = -1;

            ushort SRhigh = ReadRegisterUInt16(s, RegisterHighWord, ref ErrHigh);
            ushort SRlow = ReadRegisterUInt16(s, RegisterLowWord, ref Err);
            if (ErrHigh != 0)
                Err = ErrHigh;

            // This is ugly - but it does work.
            return Convert.ToUInt32(String.Format("0x{0,4:X4}{1,4:X4}", SRhigh, SRlow), 16);
        }

        /// <summary>
        /// ReadRegisterInt32
        ///
        /// Reads a two registers and returns the int value.
        /// 
        /// </summary>
        /// <param name="s">TCP/IP Socket connection</param>
        /// <param name="RegisterHighWord">Modbus register name(i.e. ioTSTAT::StatusWord).  This 
        ///                            is one-based and not two-based, so there is no need to
        ///                            decrement.</param>
        /// <param name="RegisterLowWord">Modbus register name(i.e. ioTSTAT::StatusWord).  This 
        ///                            is one-based and not two-based, so there is no need to
        ///                            decrement.</param>
        /// <returns>int value from the device.</returns>
        public static int ReadRegisterInt32(Socket s, int RegisterHighWord, int RegisterLowWord)
        {
            ushort SRhigh = ReadRegisterUInt16(s, RegisterHighWord);
            ushort SRlow = ReadRegisterUInt16(s, RegisterLowWord);

            // This is ugly - but it does work.
            return Convert.ToInt32(String.Format("0x{0,4:X4}{1,4:X4}", SRhigh, SRlow), 16);
        }


        /// <summary>
        /// 
        /// Write a single register.
        /// 
        /// </summary>
        /// <param name="s">TCP/IP Socket connection</param>
        /// <param name="RegisterName">Modbus data point name (1-9999, inclusive)</param>
        /// <param name="iValue">register value to write</param>
        public static string WriteRegister(Socket s, int RegisterName, int iValue)
        {
            return WriteRegister(s, RegisterName, iValue, false);
        }
        /// <summary>
        /// Throws on a null socket and rethrows socket errors. Unlike the other calls it does not
        /// return an error value. Returns "address:value" echoed from the reply.
        /// </summary>
        public static string WriteRegister(Socket s, int RegisterName, int iValue, bool ignoreReceive)
        {
            if (s == null)
                throw new System.Exception("WriteRegister: Socket == null ERROR!");

            RegisterName--;
            ushort TransactionID = 1;
            ushort ProtocolID = 0;
            ushort MessageLength = 6;
            byte UnitID = 1;
            byte FunctionCode = 6;	// write single register
            // The value is truncated to 16 bits: 70000 becomes 4464 (70000 - 65536).
            ushort value = (ushort)iValue;
            byte hi = (byte)(value / 256);
            byte lo = (byte)(value);

            byte[] Request = FormatModbusRequest(TransactionID, ProtocolID, MessageLength, UnitID, FunctionCode,
                                                    RegisterName, hi, lo);


            byte[] aResponse = new byte[256];

            // Transmit request.
            try
            {
                s.SendTimeout = _timeout;
                s.Send(Request, Request.Length, SocketFlags.None);
            }
            catch (System.Net.Sockets.SocketException)
            {
                throw;
            }


            string retVal = "";
            if (ignoreReceive == true)
                return retVal;

            try
            {
                s.ReceiveTimeout = _timeout;
                s.Receive(aResponse, aResponse.Length, SocketFlags.None);
            }
            catch (System.Net.Sockets.SocketException)
            {
                throw;
            }


            // The function 6 echo holds the address at bytes 8-9 and the written value at 10-11.
            // The receive count is not checked, so a short reply reads zeros.
            uint hi2 = aResponse[8];
            uint lo2 = aResponse[9];
            uint RetRegName = (ushort)((hi2 << 8) | lo2);
            retVal = RetRegName.ToString();

            retVal += ":";

            hi2 = aResponse[10];
            lo2 = aResponse[11];
            uint RetReadBack = (ushort)((hi2 << 8) | lo2);
            retVal += RetReadBack.ToString() ;

            return retVal;
        }


    };
}
