/*
 * Stores text in a file as a fixed header of 16-bit values, then each character's low eight bits
 * as eight 16-bit 0/1 values (most significant first) plus padding values; reading reverses this.
 * SaveTextToSecuredFile builds the bits with cBinary. GetTextFromSecuredFile skips the header and
 * the padding in the same pattern and rebuilds each character with cDecimal. The stream, writer
 * and reader are kept in instance fields that each call opens and closes.
 */
using System;
using App.Utilities;
namespace LorraRo;

internal sealed class TextSecurity
{
	/// <summary>
	/// Holds the eight bit values of one character, with index 0 being the weight-128 bit.
	/// </summary>
	private struct BitBuffer
	{
		internal short[] Bits;
	}

	/// <summary>
	/// Written before any character data; the reader skips this many values without comparing them.
	/// </summary>
	private static readonly short[] FileHeader =
	{
		80, 83, 83, 65, 66, 32, 83, 69, 67, 85, 82, 69, 68, 32, 70, 73, 76, 69,
		0, 86, 69, 82, 0, 49, 0, 0, 0, 0, 0, 1
	};

	private System.IO.Stream FS;

	private System.IO.BinaryWriter BW;

	private System.IO.BinaryReader BR;

	[System.Diagnostics.DebuggerStepThrough]
	[System.Diagnostics.DebuggerNonUserCode]
	internal bool SaveTextToSecuredFile(string TargetFilename, string Text)
	{
		try
		{
			System.IO.FileInfo fileInfo = new System.IO.FileInfo(TargetFilename);
			if (fileInfo.Exists)
			{
				// Clears attributes such as read-only so FileMode.Create can overwrite the
				// existing file.
				fileInfo.Attributes = System.IO.FileAttributes.Normal;
			}
			var buffer = new BitBuffer
			{
				Bits = new short[8]
			};
			FS = new System.IO.FileStream(TargetFilename, System.IO.FileMode.Create, System.IO.FileAccess.Write);
			BW = new System.IO.BinaryWriter(FS);
			if (!FS.CanWrite)
			{
				return false;
			}
			int index = 0;
			foreach (short value in FileHeader)
			{
				buffer.Bits[0] = value;
				BW.Write(buffer.Bits[0]);
			}
			while (Text.Length > index)
			{
				// For 'A' (65) the buffer becomes 0,1,0,0,0,0,0,1.
				if (cBinary(ref buffer, Convert.ToChar(Text[index])))
				{
					for (int bit = 0; bit <= 7; bit++)
					{
						BW.Write(buffer.Bits[bit]);
					}
					// Padding: three copies of the top bit follow every character, and a fourth
					// follows characters at odd positions, so character 0 takes 11 values and
					// character 1 takes 12.
					BW.Write(buffer.Bits[0]);
					BW.Write(buffer.Bits[0]);
					BW.Write(buffer.Bits[0]);
					if (index % 2 == 1)
					{
						BW.Write(buffer.Bits[0]);
					}
				}
				index++;
			}
			BW.Close();
			FS.Close();
			BW = null;
			FS = null;
			fileInfo.Attributes = default(System.IO.FileAttributes);
			return true;
		}
		catch (Exception)
		{
			BW?.Close();
			FS?.Close();
			BW = null;
			FS = null;
			return false;
		}
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Diagnostics.DebuggerNonUserCode]
	internal bool GetTextFromSecuredFile(string SecuredSourceFilename, ref string FileText)
	{
		try
		{
			BitBuffer buffer = new BitBuffer
			{
				Bits = new short[8]
			};
			FS = new System.IO.FileStream(SecuredSourceFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			BR = new System.IO.BinaryReader(FS);
			BR.BaseStream.Seek(0L, System.IO.SeekOrigin.Begin);
			int bitIndex = 0;
			char result = ' ';
			if (!FS.CanRead)
			{
				BR.Close();
				FS.Close();
				return false;
			}
			for (int headerIndex = 0; headerIndex < FileHeader.Length; headerIndex++)
			{
				if (FS.Position < FS.Length)
				{
					// Header values all land in Bits[0] and are discarded.
					buffer.Bits[bitIndex] = BR.ReadInt16();
				}
			}
			bitIndex = 0;
			int charCount = 0;
			while (FS.Position < FS.Length)
			{
				// Eight bits have been consumed, so this skips the padding written after that
				// character, using charCount to match the writer's odd-position rule.
				if (bitIndex == 8)
				{
					bitIndex = 0;
					if (FS.Position < FS.Length)
					{
						BR.ReadInt16();
					}
					if (FS.Position < FS.Length)
					{
						BR.ReadInt16();
					}
					if (FS.Position < FS.Length)
					{
						BR.ReadInt16();
					}
					if (charCount % 2 == 1 && FS.Position < FS.Length)
					{
						BR.ReadInt16();
					}
					charCount++;
				}
				if (FS.Position < FS.Length)
				{
					buffer.Bits[bitIndex] = BR.ReadInt16();
				}
				if (bitIndex == 7 && cDecimal(ref buffer, ref result))
				{
					// Appends to whatever FileText already held instead of replacing it.
					FileText += result.ToString();
				}
				bitIndex++;
			}
			BR.Close();
			FS.Close();
			FS = null;
			BR = null;
			return true;
		}
		catch
		{
			return false;
		}
		finally
		{
			if (FS != null)
			{
				FS.Close();
			}
			if (BR != null)
			{
				BR.Close();
			}
		}
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.Diagnostics.DebuggerNonUserCode]
	private bool cBinary(ref BitBuffer d, char a)
	{
		short value = Convert.ToInt16(a);
		short bit = 0;
		for (; bit <= 7; bit++)
		{
			d.Bits[bit] = 0;
		}
		bit = 7;
		// Fills Bits from index 7 down to 0 by repeated halving, so only the low eight bits of the
		// character code are kept; higher bits are dropped once bit passes 0.
		while (value >= 0)
		{
			if (bit <= -1)
			{
				break;
			}
			float half = value / 2;
			d.Bits[bit] = (short)(value % 2);
			value = (short)Math.Floor((double)half);
			bit--;
		}
		return true;
	}

	[System.Diagnostics.DebuggerNonUserCode]
	[System.Diagnostics.DebuggerStepThrough]
	private bool cDecimal(ref BitBuffer d, ref char result)
	{
		short total = 0;
		int index = 0;
		// Index 0 carries weight 128 and index 7 weight 1, so for example 0,1,0,0,0,0,0,1 gives 64
		// + 1 = 65.
		for (int power = 7; power >= 0; power--)
		{
			int weight = 1;
			for (int step = power; step >= 1; step--)
			{
				weight *= 2;
			}
			if (power == 0)
			{
				total += d.Bits[index];
			}
			else
			{
				total += Convert.ToInt16(d.Bits[index] * weight);
			}
			index++;
		}
		result = Convert.ToChar(total);
		return true;
	}
}
