/*
 * Provides read functions for bit reversal, bit-field extraction, sign extension, range clamping,
 * bitwise inversion and signed or unsigned saturation, each registered by name in the constructor.
 * Each wrapper checks the parameter count and validity and answers Invalid on a mismatch.
 * Otherwise it computes the result, mostly through an overload or helper. The wrappers return true
 * even for bad input, so a matched name counts as handled with an Invalid result. No write
 * functions are registered, so Write returns false for every name.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using torneTec.EIF;
using torneTec.EIF.Action;
using torneTec.EIF.Container;



namespace torneTec.EIF.Action
{
	public class FunctionProcessorStandard : FunctionProcessorBase
	{

		/// <summary>
		/// Entry n holds a mask with the lowest n bits set, from 0 at index 0 to all 64 bits at
		/// index 64, so an index is a bit count.
		/// </summary>
		private static ulong[] LowerBits64 = new ulong[]
		{
			0uL, 1uL, 3uL, 7uL, 15uL, 31uL, 63uL, 127uL, 255uL, 511uL,
			1023uL, 2047uL, 4095uL, 8191uL, 16383uL, 32767uL, 65535uL, 131071uL, 262143uL, 524287uL,
			1048575uL, 2097151uL, 4194303uL, 8388607uL, 16777215uL, 33554431uL, 67108863uL, 134217727uL, 268435455uL, 536870911uL,
			1073741823uL, 2147483647uL, 4294967295uL, 8589934591uL, 17179869183uL, 34359738367uL, 68719476735uL, 137438953471uL, 274877906943uL, 549755813887uL,
			1099511627775uL, 2199023255551uL, 4398046511103uL, 8796093022207uL, 17592186044415uL, 35184372088831uL, 70368744177663uL, 140737488355327uL, 281474976710655uL, 562949953421311uL,
			1125899906842623uL, 2251799813685247uL, 4503599627370495uL, 9007199254740991uL, 18014398509481983uL, 36028797018963967uL, 72057594037927935uL, 144115188075855871uL, 288230376151711743uL, 576460752303423487uL,
			1152921504606846975uL, 2305843009213693951uL, 4611686018427387903uL, 9223372036854775807uL, 18446744073709551615uL
		};

		public FunctionProcessorStandard()
		{
			RegisterFunctions();
		}

		/// <summary>
		/// Runs once from the constructor. A second call would register nothing, because each name
		/// is already taken.
		/// </summary>
		protected void RegisterFunctions()
		{
			RegisterReadFunction("rev", GetReverseOrder);
			RegisterReadFunction("bit", GetBits);
			RegisterReadFunction("sgn", GetSignExtend);
			RegisterReadFunction("rng", GetRange);
			RegisterReadFunction("not", GetInverse);
			RegisterReadFunction("ssov", GetSsov);
			RegisterReadFunction("suov", GetSuov);
		}


		/// <summary>
		/// Expects the value first and then the bit count.
		/// </summary>
		private static bool GetSsov(IFunctionProcessor iFunctionProcessor, IList<ValueType> Parameter, out ValueType Value, Container.Container Flags)
		{
			if (Parameter.Count != 2 || !CheckParams(Parameter))
			{
				Value = ValueType.Invalid;
				return true;
			}
			Value = GetSsov(Parameter[0], Parameter[1]);
			return true;
		}
		/// <summary>
		/// Saturates value to a signed range of bit bits, with sov = 2^(bit-1) - 1. With bit = 8,
		/// sov is 127, so 200 becomes 127, -200 becomes -128, and 100 is returned as it is.
		/// </summary>
		private static ValueType GetSsov(ValueType value, ValueType bit)
		{
			long v = value;
			ulong b = bit;
			long sov = (long)LowerBits64[b - 1];
			if (v >= 0)
			{
				if (v < sov)
					return value;
				return value.New(value, sov);
			}
			else
			{
				if (v > -sov - 1)
					return value;
				return value.New(value, -sov - 1);
			}
		}

		private static bool GetSuov(IFunctionProcessor iFunctionProcessor, IList<ValueType> Parameter, out ValueType Value, Container.Container Flags)
		{
			if (Parameter.Count != 2 || !CheckParams(Parameter))
			{
				Value = ValueType.Invalid;
				return true;
			}
			Value = GetSuov(Parameter[0], Parameter[1]);
			return true;
		}
		/// <summary>
		/// Saturates to an unsigned range of bit bits, with sov = 2^bit - 1, and maps any negative
		/// value to 0. With bit = 8, 300 becomes 255 and -5 becomes 0.
		/// </summary>
		private static ValueType GetSuov(ValueType value, ValueType bit)
		{
			long v = value;
			ulong b = bit;
			long sov = (long)LowerBits64[b];
			if (v >= 0)
			{
				// Compared unsigned, so the 64-bit mask, -1 as a long, lets every value pass.
				if ((ulong)v < (ulong)sov)
					return value;
				return value.New(value, sov);
			}
			else
			{
				return value.New(value, 0);
			}
		}

		private static bool GetReverseOrder(IFunctionProcessor iFunctionProcessor, IList<ValueType> Parameter, out ValueType Value, Container.Container Flags)
		{
			if (Parameter.Count != 2 || !CheckParams(Parameter))
			{
				Value = ValueType.Invalid;
				return true;
			}
			Value = GetReverseOrder(Parameter[0], Parameter[1]);
			return true;
		}

		/// <summary>
		/// Reverses the lowest bit bits of value by shifting each low bit of value into the bottom
		/// of retVal, and drops any higher bits. With value = 3 and bit = 4, retVal goes 1, 3, 6,
		/// 12, so 0011 becomes 1100.
		/// </summary>
		private static ValueType GetReverseOrder(ValueType value, ValueType bit)
		{
			ValueType retVal = value.New(value, 0);
			ValueType mask = value.New(value, 1);

			while (bit > 0)
			{
				retVal <<= 1;
				retVal = retVal | (value & mask);
				value >>= 1;
				bit--;
			}
			return retVal;
		}

		private bool GetBits(IFunctionProcessor iFunctionProcessor, IList<ValueType> Parameter, out ValueType Value, Container.Container Flags)
		{
			if (Parameter.Count != 3 || !CheckParams(Parameter))
			{
				Value = ValueType.Invalid;
				return true;
			}
			Value = GetBits(Parameter[0], Parameter[1], Parameter[2]);
			return true;
		}

		/// <summary>
		/// The bit positions may be given in either order and are swapped. Positions outside 0..63
		/// give Invalid.
		/// </summary>
		private ValueType GetBits(ValueType value, int bitFrom, int bitTo)
		{
			if (bitFrom < 0 || bitFrom > 63)
				return ValueType.Invalid;
			if (bitTo < 0 || bitTo > 63)
				return ValueType.Invalid;

			if (bitFrom > bitTo)
			{
				int temp = bitTo;
				bitTo = bitFrom;
				bitFrom = temp;
			}
			// From bit 0 the mask covers bitTo + 1 bits. For example, bit(v, 0, 7) uses the mask
			// 255.
			if (bitFrom == 0)
				return (value & LowerBits64[bitTo + 1]);

			// For bits 4 to 7 of 171, numbits is 4, and (171 >> 4) & 15 gives 10.
			int numbits = bitTo - bitFrom + 1;
			return ((value >> bitFrom) & (LowerBits64[numbits]));
		}

		private bool GetSignExtend(IFunctionProcessor iFunctionProcessor, IList<ValueType> Parameter, out ValueType Value, Container.Container Flags)
		{
			if (Parameter.Count != 2 || !CheckParams(Parameter))
			{
				Value = ValueType.Invalid;
				return true;
			}
			Value = SignExtend(Parameter[0], Parameter[1]);
			return true;
		}

		/// <summary>
		/// Treats the top one of noofbits bits as the sign. For example, with 8 bits, lowBits = 127
		/// and signBit = 128, so 0x80 becomes -128.
		/// </summary>
		private ValueType SignExtend(ValueType value, int noofbits)
		{
			// noofbits counts from 1 to 64 in bits

			if (noofbits < 2 || noofbits > 64)
				return ValueType.Invalid;

			ulong lowBits = LowerBits64[noofbits - 1];
			ulong signBit = lowBits + 1ul;

			// With a clear sign bit, the result is the field's lower bits with everything above
			// them cleared. With 8 bits, 0x7F stays 127 and 0x17F also becomes 127.
			if ((ulong)(value & signBit) == 0ul)
				return value & lowBits;

			// extend has every bit above the field set, so OR-ing it with the masked field fills
			// the upper bits with ones.
			long extend = ~((long)lowBits);

			return value.New(value, (long)((ulong)(value & lowBits)) | extend);
		}

		private bool GetRange(IFunctionProcessor iFunctionProcessor, IList<ValueType> Parameter, out ValueType Value, Container.Container Flags)
		{
			if (Parameter.Count != 3 || !CheckParams(Parameter))
			{
				Value = ValueType.Invalid;
				return true;
			}

			Value = Range(Parameter[0], Parameter[1], Parameter[2]);
			return true;
		}
		private bool GetInverse(IFunctionProcessor iFunctionProcessor, IList<ValueType> Parameter, out ValueType Value, Container.Container Flags)
		{
			if (Parameter.Count != 1 || !CheckParams(Parameter))
			{
				Value = ValueType.Invalid;
				return true;
			}
			ValueType v = Parameter[0];
			// When !v is false, the result is the bitwise complement taken as a long, so 5 becomes
			// -6.
			if (!v)
				Value = ValueType.Invalid;
			else
				Value = v.New(v, (long)~v);
			return true;
		}
		/// <summary>
		/// When min exceeds max the first test cannot pass, so the result is min for values below
		/// min and max otherwise. For example, Range(5, 10, 0) gives 10.
		/// </summary>
		private ValueType Range(ValueType value, ValueType min, ValueType max)
		{
			if (min <= value && value <= max)
				return value;
			return value < min ? min : max;
		}

	}
}
