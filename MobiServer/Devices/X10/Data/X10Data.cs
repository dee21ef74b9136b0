/*
 * Converts X10 house letters, unit numbers and repeat counts to and from single byte codes through
 * three static lookup tables, and holds byte and string constants plus a Base record that turns to
 * and from a string array. Each table class keeps its Hashtable in a static field that stays null
 * until its InitHashtable is called, so every lookup depends on that call coming first. Lookups
 * scan the keys in turn and return 0x00, '\0' or 0 when nothing matches. Base.Parse reads the
 * arrays that Base.ToArray writes, led by the Header string.
 */
using System;
using System.Collections;
namespace MobiServer.Devices.X10.Data
{
	public class HouseCodes
	{
		/// <summary>
		/// Null until InitHashtable runs; GetBinary then throws NullReferenceException, while
		/// GetChar catches it and returns '\0'.
		/// </summary>
		private static Hashtable houseCodes;

		public static void InitHashtable()
		{
			// A fresh table on each call, so a second call replaces the old one instead of failing
			// on duplicate keys.
			houseCodes = new Hashtable();
			houseCodes.Add('A', (byte)0x46);
			houseCodes.Add('B', (byte)0x4E);
			houseCodes.Add('C', (byte)0x42);
			houseCodes.Add('D', (byte)0x4A);
			houseCodes.Add('E', (byte)0x41);
			houseCodes.Add('F', (byte)0x49);
			houseCodes.Add('G', (byte)0x45);
			houseCodes.Add('H', (byte)0x4D);
			houseCodes.Add('I', (byte)0x47);
			houseCodes.Add('J', (byte)0x4F);
			houseCodes.Add('K', (byte)0x43);
			houseCodes.Add('L', (byte)0x4B);
			houseCodes.Add('M', (byte)0x40);
			houseCodes.Add('N', (byte)0x48);
			houseCodes.Add('O', (byte)0x44);
			houseCodes.Add('P', (byte)0x4C);
		}

		public static byte GetBinary(char hcode)
		{
			byte hbinary = 0x00;
			// Only case is normalised: 'a' becomes 'A' and yields 0x46; any char outside A to P
			// falls through to 0x00, which no entry uses.
			hcode = Char.ToUpper(hcode);
			foreach (char curHCode in houseCodes.Keys)
			{
				if (curHCode == hcode)
				{
					hbinary = (byte)houseCodes[curHCode];
					break;
				}
			}
			return hbinary;
		}

		public static char GetChar(byte hbinary)
		{
			char hcode = '\x0000';
			try
			{
				foreach (char curHCode in houseCodes.Keys)
				{
					byte curHBinary = (byte)houseCodes[curHCode];
					if (curHBinary == hbinary)
					{
						hcode = curHCode;
						break;
					}
				}
			}
			catch (Exception) { return hcode; }
			return hcode;
		}
	}

	public class UnitCodes
	{
		/// <summary>
		/// Unit and house tables share byte values (unit 11 and house 'A' both map to 0x46), so the
		/// caller must already know which kind of byte it holds.
		/// </summary>
		private static Hashtable unitCodes;

		public static void InitHashtable()
		{
			unitCodes = new Hashtable();
			unitCodes.Add(1, (byte)0x4C);
			unitCodes.Add(2, (byte)0x5C);
			unitCodes.Add(3, (byte)0x44);
			unitCodes.Add(4, (byte)0x54);
			unitCodes.Add(5, (byte)0x42);
			unitCodes.Add(6, (byte)0x52);
			unitCodes.Add(7, (byte)0x4A);
			unitCodes.Add(8, (byte)0x5A);
			unitCodes.Add(9, (byte)0x4E);
			unitCodes.Add(10, (byte)0x5E);
			unitCodes.Add(11, (byte)0x46);
			unitCodes.Add(12, (byte)0x56);
			unitCodes.Add(13, (byte)0x40);
			unitCodes.Add(14, (byte)0x50);
			unitCodes.Add(15, (byte)0x48);
			unitCodes.Add(16, (byte)0x58);
		}

		/// <summary>
		/// Unit numbers outside 1 to 16 return 0x00.
		/// </summary>
		public static byte GetBinary(int ucode)
		{
			byte ubinary = 0x00;
			foreach (int curUCode in unitCodes.Keys)
			{
				if (curUCode == ucode)
				{
					ubinary = (byte)unitCodes[curUCode];
					break;
				}
			}
			return ubinary;
		}

		/// <summary>
		/// Returns 0, a value no unit key uses, for a byte not in the table; throws if
		/// InitHashtable has not run.
		/// </summary>
		public static int GetNumber(byte ubinary)
		{
			int ucode = 0;
			foreach (int curUCode in unitCodes.Keys)
			{
				byte curUBinary = (byte)unitCodes[curUCode];
				if (curUBinary == ubinary)
				{
					ucode = curUCode;
					break;
				}
			}
			return ucode;
		}
	}

	public class RepeatCounts
	{
		private static Hashtable repeatCounts;

		public static void InitHashtable()
		{
			// Each value is 0x40 plus the count, so 1 gives 0x41 and 15 gives 0x4F; 0 and 16 are
			// absent and GetBinary returns 0x00 for them.
			repeatCounts = new Hashtable();
			repeatCounts.Add(1, (byte)0x41);
			repeatCounts.Add(2, (byte)0x42);
			repeatCounts.Add(3, (byte)0x43);
			repeatCounts.Add(4, (byte)0x44);
			repeatCounts.Add(5, (byte)0x45);
			repeatCounts.Add(6, (byte)0x46);
			repeatCounts.Add(7, (byte)0x47);
			repeatCounts.Add(8, (byte)0x48);
			repeatCounts.Add(9, (byte)0x49);
			repeatCounts.Add(10, (byte)0x4A);
			repeatCounts.Add(11, (byte)0x4B);
			repeatCounts.Add(12, (byte)0x4C);
			repeatCounts.Add(13, (byte)0x4D);
			repeatCounts.Add(14, (byte)0x4E);
			repeatCounts.Add(15, (byte)0x4F);
		}

		public static byte GetBinary(int rcount)
		{
			byte rbinary = 0x00;
			foreach (int curRCount in repeatCounts.Keys)
			{
				if (curRCount == rcount)
				{
					rbinary = (byte)repeatCounts[curRCount];
					break;
				}
			}
			return rbinary;
		}

		/// <summary>
		/// Returns 0 when the byte is not between 0x41 and 0x4F.
		/// </summary>
		public static int GetNumber(byte rbinary)
		{
			int rcount = 0;
			foreach (int curRCount in repeatCounts.Keys)
			{
				byte curRBinary = (byte)repeatCounts[curRCount];
				if (curRBinary == rbinary)
				{
					rcount = curRCount;
					break;
				}
			}
			return rcount;
		}
	}

	public class Commands
	{
		// command type definitions
		public enum ReadyStates { ACK, NAK, Error } 
		// command constants
		public const byte START_BIT					= 0x02;
		public const byte ACK						= 0x06;
		public const byte NAK						= 0x15;
		public const byte CR						= 0x0D;
		public const byte START_COMMAND				= 0x63;

		// function bit constants
		public const byte ON						= 0x45;
		public const byte OFF						= 0x47;
		public const byte DIM						= 0x49;
		public const byte BRIGHT					= 0x4B;
		public const byte ALL_LIGHTS_OFF			= 0x4D;
		public const byte ALL_LIGHTS_ON				= 0x43;
		public const byte ALL_UNITS_OFF				= 0x41;
		public const byte HAIL_REQUEST				= 0x51;
		public const byte PRESET_DIM_HIGH			= 0x57;
		public const byte PRESET_DIM_LOW			= 0x55;
		public const byte STATUS_REQUEST			= 0x5F;
		public const byte STATUS_ON					= 0x5B;
		public const byte STATUS_OFF				= 0x5D;
		public const byte EXTENDED_CODE				= 0x4F;
		public const byte EXTENDED_DATA				= 0x59;
		public const byte COMMAND_RECEIVED			= 0x58;
		public const byte COMMAND_EXTERNAL			= 0x78;
	}

	public class States
	{
		public const string In						= "In";
		public const string Out						= "Out";
		public const string Attach					= "Attach";
		public const string Dettach					= "Dettach";
	}

	public class Types
	{
		public const string Lamp					= "Lamp";
		public const string Appliance				= "Appliance";
		public const string Power					= "Power";
		public const string Bright					= "Bright";
	}

	/// <summary>
	/// One device message whose fields are set only by the constructors and read through getters.
	/// </summary>
	public class Base
	{
		public const string	Header					= "X10";
		private	string		state;
		private	char		houseCode;
		private	int			unitCode;
		private	string		type;
		private int			data;
		
		public Base(string state, char houseCode, int unitCode, string type, int data)
		{
			this.state					= state;
			this.houseCode				= houseCode;
			this.unitCode				= unitCode;
			this.type					= type;
			this.data					= data;
		}

		/// <summary>
		/// Leaves data at 0.
		/// </summary>
		public Base(string state, char houseCode, int unitCode, string type)
		{
			this.state					= state;
			this.houseCode				= houseCode;
			this.unitCode				= unitCode;
			this.type					= type;
		}

		/// <summary>
		/// Leaves data at 0 and defaults type to Lamp.
		/// </summary>
		public Base(string state, char houseCode, int unitCode)
		{
			this.state					= state;
			this.houseCode				= houseCode;
			this.unitCode				= unitCode;
			this.type					= Types.Lamp;
		}

		public string State
		{
			get { return state; }
		}

		public char HouseCode
		{
			get { return houseCode; }
		}

		public int UnitCode
		{
			get { return unitCode; }
		}

		public string Type
		{
			get { return type; }
		}

		public int Data
		{
			get { return data; }
		}

		/// <summary>
		/// Attach and Dettach drop Data, giving five strings; In and Out give six; any other state,
		/// null included, yields null.
		/// </summary>
		public string[] ToArray()
		{
			string[] result = null;
			switch (this.State)
			{
				case States.Attach:
				case States.Dettach:
					result = new string[5] { Header, State, HouseCode.ToString(), UnitCode.ToString(), Type };
					break;
				case States.In:
				case States.Out:
					result = new string[6] { Header, State, HouseCode.ToString(), UnitCode.ToString(), Type, this.Data.ToString() };
					break;
			}
			return result;	
		}

		/// <summary>
		/// Picks a constructor by length: four elements use the Lamp default, five add a type, six
		/// or more add data and ignore the rest. For example {"X10","In","a","3","Lamp","50"} gives
		/// house 'a' (not uppercased), unit 3 and data 50. A wrong header, or any exception from a
		/// short or null array, an empty house string or non-numeric numbers, returns null; state
		/// and type are not checked.
		/// </summary>
		public static Base Parse(string[] args)
		{
            try
            {
                Base result = null;
                if (args[0] != Header) return null;
                string state = args[1];
                char houseCode = args[2].ToCharArray()[0];
                int unitCode = int.Parse(args[3]);
                if (args.Length < 5)
                {
                    result = new Base(state, houseCode, unitCode);
                }
                else if (args.Length < 6)
                {
                    string type = args[4];
                    result = new Base(state, houseCode, unitCode, type);
                }
                else
                {
                    string type = args[4];
                    int data = int.Parse(args[5]);
                    result = new Base(state, houseCode, unitCode, type, data);
                }
                return result;
            }
            catch (Exception) { return null; }
		}


		
	}
}
