using System;
using System.Globalization;

namespace HeightmapEditor {
	/// <summary>
	/// All number parsing sucks, this makes it suck a bit less.
	/// </summary>
	public class StringValueParser {
		/// <summary>
		/// A new NumberFormatInfo is writable and holds invariant settings. The four-string
		/// constructor edits it and the other constructors replace it.
		/// </summary>
		NumberFormatInfo number_format = new NumberFormatInfo();

		/// <summary>
		/// Fixed to en-US so that files use '.' decimals whatever the machine's culture. "1.5"
		/// reads as 1.5 even on a system that writes 1,5.
		/// </summary>
		public StringValueParser(){
			CultureInfo info = new CultureInfo("en-US");
			number_format = info.NumberFormat;
		}

		public StringValueParser(string culture){
			CultureInfo info = new CultureInfo(culture);
			number_format = info.NumberFormat;
		}

		/// <summary>
		/// All other settings keep their invariant defaults. With "," as decimal and "." as group
		/// separator, ParseDouble("1.234,5") gives 1234.5.
		/// </summary>
		public StringValueParser(string positive_sign, string negative_sign, string decimal_seperator, string group_seperator){
			number_format.PositiveSign = positive_sign;
			number_format.NegativeSign = negative_sign;
			number_format.NumberDecimalSeparator = decimal_seperator;
			number_format.NumberGroupSeparator = group_seperator;
		}

		// Return parsed Byte from string
		public short ParseByte(string input){
			byte value = 0;
			try{
				value = byte.Parse(input,number_format);
			}catch{
				// Set default value on parse error
				value = 0;
			}
			return value;
		}

		/// <summary>
		/// Any failure, including null input, bad format or overflow, returns default_value.
		/// </summary>
		public short ParseByte(string input, byte default_value){
			byte value = 0;
			try{
				value = byte.Parse(input,number_format);
			}catch{
				// Set default value on parse error
				value = default_value;
			}
			return value;
		}

		// Return parsed Short from string
		public short ParseShort(string input){
			short value = 0;
			try{
				value = short.Parse(input,number_format);
			}catch{
				// Set default value on parse error
				value = 0;
			}
			return value;
		}

		public short ParseShort(string input, short default_value){
			short value = 0;
			try{
				value = short.Parse(input,number_format);
			}catch{
				// Set default value on parse error
				value = default_value;
			}
			return value;
		}

		// Return parsed Int from string
		public int ParseInt(string input){
			int value = 0;
			try{
				value = int.Parse(input,number_format);
			}catch{
				// Set default value on parse error
				value = 0;
			}
			return value;
		}

		public int ParseInt(string input, int default_value){
			int value = 0;
			try{
				value = int.Parse(input,number_format);
			}catch{
				// Set default value on parse error
				value = default_value;
			}
			return value;
		}

		// Return parsed Long from string
		public long ParseLong(string input){
			long return_value = 0;
			try{
				return_value = long.Parse(input,number_format);
			}catch{
				// Set default value on parse error
				return_value = 0;
			}
			return return_value;
		}

		public long ParseLong(string input, long default_value){
			long return_value = 0;
			try{
				return_value = long.Parse(input,number_format);
			}catch{
				// Set default value on parse error
				return_value = default_value;
			}
			return return_value;
		}

		// Return parsed Double from string
		public double ParseDouble(string input){
			double return_value = 0;
			try{
				return_value = double.Parse(input,number_format);
			}catch{
				// Set default value on parse error
				return_value = 0.0f;
			}
			return return_value;
		}

		public double ParseDouble(string input, double default_value){
			double return_value = 0;
			try{
				return_value = double.Parse(input,number_format);
			}catch{
				// Set default value on parse error
				return_value = default_value;
			}
			return return_value;
		}

		// Return parsed Float from string
		public float ParseFloat(string input){
			float return_value = 0;
			try{
				return_value = float.Parse(input,number_format);
			}catch{
				// Set default value on parse error
				return_value = 0.0f;
			}
			return return_value;
		}

		public float ParseFloat(string input, float default_value){
			float return_value = 0;
			try{
				return_value = float.Parse(input,number_format);
			}catch{
				// Set default value on parse error
				return_value = default_value;
			}
			return return_value;
		}


		// Write value to string with correct termination.
		public string WriteValue(byte input){
			return input.ToString(number_format);
		}

		// Write value to string with correct termination.
		public string WriteValue(short input){
			return input.ToString(number_format);
		}

		// Write value to string with correct termination.
		public string WriteValue(int input){
			return input.ToString(number_format);
		}

		// Write value to string with correct termination.
		public string WriteValue(long input){
			return input.ToString(number_format);
		}

		// Write value to string with correct termination.
		public string WriteValue(double input){
			return input.ToString(number_format);
		}

		// Write value to string with correct termination.
		public string WriteValue(float input){
			return input.ToString(number_format);
		}
	}
}
