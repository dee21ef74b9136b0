using System;

namespace MobiServer
{
	// Message states: plain messages use Normal
	public enum States { Normal, Error, Debug }

	// EventArg class for the message control
	public class MessageEventArgs : EventArgs
	{
		// Fields
		private string	message;
		private States	state;

		public MessageEventArgs(string message, States state)
		{
			this.message	= message;
			this.state		= state;
		}

		public MessageEventArgs(string message)
			: this(message, States.Normal)
		{
		}

		// properties
		public string Message
		{
			get { return message; }
		}

		public States State
		{
			get { return state; }
		}
	}

	// EventArg class for server traffic: one line split into its comma separated fields
	public class ServerEventArgs : EventArgs
	{
		private string[]	args;

		public ServerEventArgs(string[] args)
		{
			this.args		= args;
		}

		public string[] Args
		{
			get { return args; }
		}
	}

	// delegate definition
	public delegate void MessageHandler(Object sender, MessageEventArgs e);
	public delegate void ReadHandler(Object sender, ServerEventArgs e);
	public delegate void WriteHandler(Object sender, ServerEventArgs e);
}
