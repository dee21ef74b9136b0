using System;

namespace MobiServer.Devices.X10.Data
{
	public class Database
	{
		// X10 function codes, valued as the raw bytes of Commands
		public enum SpecFunc : byte
		{
			On			= Commands.ON,
			Off			= Commands.OFF,
			Dim			= Commands.DIM,
			Bright		= Commands.BRIGHT
		}
	}
}
