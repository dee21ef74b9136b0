/*
 * Carries one event's house code, unit code, function byte and repeat count to subscribers, and
 * declares the matching read and write handler signatures.
 */
using System;

namespace MobiServer.Devices.X10.Data
{

	// EventArg class
	public class X10EventArgs : EventArgs
	{
		// Fields
		private char	houseCode;
		private int		unitCode;
		private byte	functionCode;
		private int		repeatCount;
		
		// hailing X10EventArgs contructor
		public X10EventArgs(char houseCode, int unitCode, byte functionCode, int repeatCount)
		{
			this.houseCode			= houseCode;
			this.unitCode			= unitCode;
			this.functionCode		= functionCode;
			this.repeatCount		= repeatCount;
		}

		// normal X10EventArgs contructor
		public X10EventArgs(char houseCode, int unitCode, byte functionCode)
		{
			this.houseCode			= houseCode;
			this.unitCode			= unitCode;
			this.functionCode		= functionCode;
			// 0 lies outside the 1 to 15 range RepeatCounts maps, and equals what
			// RepeatCounts.GetNumber returns for an unknown byte.
			this.repeatCount		= 0;
		}

		// properties
		public char HouseCode
		{
			get { return houseCode; }
		}

		public int UnitCode
		{
			get { return unitCode; }
		}

		public byte FunctionCode
		{
			get { return functionCode; }
		}

		public int RepeatCount
		{
			get { return repeatCount; }
		}
	}

	// delegate definition
	public delegate void ReadHandler(Object sender, X10EventArgs e);
	/// <summary>
	/// Both delegates share one signature, so any method that fits one also fits the other.
	/// </summary>
	public delegate void WriteHandler(Object sender, X10EventArgs e);
}
