/*
 * Defines the program's exception types, all derived from ZENVATROException, which keeps its text
 * in a protected field that callers read through EMsg rather than through Exception.Message. Each
 * subclass fills that field in its constructor: four use fixed text, and the other four take it
 * from the caller.
 */
using System;

namespace ZENVATRO
{
	public class ZENVATROException:Exception
	{
		/// <summary>
		/// Stays null if a ZENVATROException is built directly, because its parameterless
		/// constructor assigns nothing here.
		/// </summary>
		protected string message;
		public string EMsg
		{
			get {return message;}
		}

		public ZENVATROException()
		{
		}
	}
	
	public class WrongParameterException:ZENVATROException
	{
		public WrongParameterException()
			
		{
			message="Wrong Parameter";
		}
	}
	
	public class ScanAbortException:ZENVATROException
	{
		public ScanAbortException()
			
		{
			message="Scan Abort Occured!";
		}
	}
	public class UsbDisconnectedException:ZENVATROException
	{
		public UsbDisconnectedException()
			
		{
			message="USB Disconnected";
		}
	}
	
	public class FreqOutOfRange:ZENVATROException
	{
		public FreqOutOfRange()
			
		{
			message="The Frequency must be between 1-20 Hz!";
		}
	}

	public class InvalidNumberOfColumnException:ZENVATROException
	{
		public InvalidNumberOfColumnException(string msg)
		{
			message=msg;
		}
	}

	public class FileLengthException:ZENVATROException
	{
		public FileLengthException(string msg)
		{
			message=msg;
		}
	}

	public class IntervalException:ZENVATROException
	{
		public IntervalException(string msg)
		{
			message=msg;
		}
	}

	public class FileOpenException:ZENVATROException
	{
		public FileOpenException(string msg)
		{
			message=msg;
		}
	}
}
