/*
 * Wraps int, long, float and double so that the number held in a field is its bits XORed with a
 * random key chosen when the wrapper is made. Implicit conversions let code assign and read plain
 * numbers: converting in draws a key from ObscuredTypeUtility and stores the XORed bits, and
 * converting out XORs them again. Equality and hash codes use the decoded number, so two wrappers
 * of the same number match even under different keys. Json.NET writes the stored bits and the key,
 * not the plain number.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using Newtonsoft.Json;

namespace Gravity
{
	[Serializable]
	public struct ObscuredInt : IEquatable<ObscuredInt>
	{
		/// <summary>
		/// Both private fields carry [JsonProperty], so Json.NET writes and restores them. Decoding
		/// needs the pair, since value alone is only the XORed bits.
		/// </summary>
		[JsonProperty]
		private int value;
		[JsonProperty]
		private int key;
		
		/// <summary>
		/// Takes bits that are already XORed, together with their key; only the implicit conversion
		/// calls it.
		/// </summary>
		private ObscuredInt(int value, int key)
		{
			this.value = value;
			this.key = key;
		}
	    
		#region public - static
		
		private int InternalDecrypt()
		{
			int decrypted = Decrypt(value, key);
			return decrypted;
		}
		
		/// <summary>
		/// XOR undoes itself, so Encrypt and Decrypt perform the same operation. With value 5 and
		/// key 3, Encrypt gives 6, and Decrypt(6, 3) gives 5 again.
		/// </summary>
		public static int Encrypt(int value, int key)
		{
	        return value ^ key;
		}
	
		public static int Decrypt(int value, int key)
		{
	        return value ^ key;
		}

		public static int GetRandomKey()
		{
			return ObscuredTypeUtility.GetRandomKeyInt32();
		}

	    #endregion

	    #region public - instance methods


	    public override string ToString()
	    {
	        return InternalDecrypt().ToString();
	    }
	    
	    /// <summary>
	    /// Identical stored bits and key prove equality without decoding. Otherwise the decoded
	    /// numbers are compared, because the same number under two different keys is stored as two
	    /// different bit patterns.
	    /// </summary>
	    public bool Equals(ObscuredInt other)
	    {
		    if (value == other.value && key == other.key)
			    return true;
	        
			return InternalDecrypt() == other.InternalDecrypt();
	    }

	    public override bool Equals(object obj)
	    {
	        if (obj is ObscuredInt)
	        {
	            return Equals((ObscuredInt)obj);
	        }

	        return false;
	    }

	    /// <summary>
	    /// Hashing the decoded number keeps the hash consistent with Equals: equal numbers hash
	    /// alike whatever their keys.
	    /// </summary>
	    public override int GetHashCode()
	    {
	        return InternalDecrypt().GetHashCode();
	    }
	    
	    #endregion

	    #region operators implicit conversions

	    public static implicit operator ObscuredInt(int value)
	    {
	        // A fresh key is drawn on every conversion, so assigning the same number twice usually
	        // leaves different bits in the field.
	        int key = GetRandomKey();
		    ObscuredInt res = new ObscuredInt(Encrypt(value, key), key);
	        return res;
	    }

	    public static implicit operator int(ObscuredInt value)
	    {
			return value.InternalDecrypt();
	    }

	    #endregion
	}

	/// <summary>
	/// Uses the same scheme as ObscuredInt over 64 bits, with keys from GetRandomKeyInt64.
	/// </summary>
	[Serializable]
	public struct ObscuredLong : IEquatable<ObscuredLong>
	{
		[JsonProperty]
		private long value;
		[JsonProperty]
		private long key;
		
		private ObscuredLong(long value, long key)
		{
			this.value = value;
			this.key = key;
		}
		
		#region public - static

		private long InternalDecrypt()
		{
			long decrypted = Decrypt(value, key);
			return decrypted;
		}
	    
		public static long Encrypt(long value, long key)
		{
			return value ^ key;
		}
	
		public static long Decrypt(long value, long key)
		{
			return value ^ key;
		}

		public static long GetRandomKey()
		{
			return ObscuredTypeUtility.GetRandomKeyInt64();
		}

		#endregion
	    
		#region public - instance methods

		public override string ToString()
		{
			return InternalDecrypt().ToString ();
		}
		
		public bool Equals(ObscuredLong other)
		{
			if (value == other.value && key == other.key)
				return true;
			
			return InternalDecrypt() == other.InternalDecrypt();
		}
	
	    public override bool Equals(object obj)
	    {
	        if (obj is ObscuredLong)
	        {
	            return Equals((ObscuredLong)obj);
	        }
	
	        return false;
	    }
	
	    public override int GetHashCode()
	    {
	        return InternalDecrypt().GetHashCode();
	    }
	    
	    #endregion
	
	    #region operators implicit conversions
	
	    public static implicit operator ObscuredLong(long value)
	    {
	        long key = GetRandomKey();
		    ObscuredLong res = new ObscuredLong(Encrypt(value, key), key);
	        return res;
	    }
	
	    public static implicit operator long(ObscuredLong value)
	    {
			return value.InternalDecrypt();
	    }

	    #endregion
	}
	
	[Serializable]
	public struct ObscuredFloat : IEquatable<ObscuredFloat>
	{
		/// <summary>
		/// The stored field is a union, so its integer bits can be XORed. JSON sees only IntValue
		/// because FloatValue is ignored.
		/// </summary>
		[JsonProperty]
		private FloatIntUnion value;
		[JsonProperty]
	    private int key;
		
		private ObscuredFloat(int value, int key)
		{
			FloatIntUnion temp = new FloatIntUnion();
			temp.IntValue = value;
			this.value = temp;
			this.key = key;
		}
	    
		#region public - static
		
		private float InternalDecrypt()
		{
			float decrypted = Decrypt(value.IntValue, key);
			return decrypted;
		}
		
		/// <summary>
		/// The float is reinterpreted as its 32-bit pattern through the union, with no numeric
		/// conversion, and then XORed. Decrypt reverses both steps, so the exact bits come back,
		/// including for NaN and -0.
		/// </summary>
		public static int Encrypt(float value, int key)
		{
			FloatIntUnion u = new FloatIntUnion();
			u.FloatValue = value;
			return u.IntValue ^ key;
		}
	
		public static float Decrypt(int value, int key)
		{
			FloatIntUnion u = new FloatIntUnion();
			u.IntValue = value ^ key;
			return u.FloatValue;
		}

		public static int GetRandomKey()
		{
			return ObscuredTypeUtility.GetRandomKeyInt32();
		}

	    #endregion

	    #region public - instance methods

	    public override string ToString()
	    {
	        return InternalDecrypt().ToString();
	    }
	    
	    /// <summary>
	    /// The fallback compares with float ==, so there NaN never equals NaN and 0 equals -0. A
	    /// NaN copy with identical bits and key still returns true through the first check.
	    /// </summary>
	    public bool Equals(ObscuredFloat other)
	    {
		    if (value.IntValue == other.value.IntValue && key == other.key)
			    return true;
	        
			return InternalDecrypt() == other.InternalDecrypt();
	    }

	    public override bool Equals(object obj)
	    {
	        if (obj is ObscuredFloat)
	        {
	            return Equals((ObscuredFloat)obj);
	        }

	        return false;
	    }

	    public override int GetHashCode()
	    {
	        return InternalDecrypt().GetHashCode();
	    }
	    
	    #endregion

	    #region operators implicit conversions

	    public static implicit operator ObscuredFloat(float value)
	    {
	        int key = GetRandomKey();
		    ObscuredFloat res = new ObscuredFloat(Encrypt(value, key), key);
	        return res;
	    }

	    public static implicit operator float(ObscuredFloat value)
	    {
			return value.InternalDecrypt();
	    }
	
	    #endregion
	
		/// <summary>
		/// Explicit layout puts both fields at offset 0, so writing one field and reading the other
		/// reinterprets the same four bytes.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		public struct FloatIntUnion
		{
			[FieldOffset(0)]
			[JsonIgnore]
			public float FloatValue;
			[FieldOffset(0)]
			public int IntValue;
		}
    }

	/// <summary>
	/// Uses the same scheme as ObscuredFloat over 64 bits, with DoubleLongUnion and 64-bit keys.
	/// </summary>
	[Serializable]
	public struct ObscuredDouble : IEquatable<ObscuredDouble>
	{
		[JsonProperty]
		private DoubleLongUnion value;
		[JsonProperty]
	    private long key;
		
		private ObscuredDouble(long value, long key)
		{
			DoubleLongUnion temp = new DoubleLongUnion();
			temp.LongValue = value;
			this.value = temp;
			this.key = key;
		}
	    
		#region public - static
		
		private double InternalDecrypt()
		{
			double decrypted = Decrypt(value.LongValue, key);
			return decrypted;
		}
		
		public static long Encrypt(double value, long key)
		{
			DoubleLongUnion u = new DoubleLongUnion();
			u.DoubleValue = value;
			return u.LongValue ^ key;
		}
	
		public static double Decrypt(long value, long key)
		{
			DoubleLongUnion u = new DoubleLongUnion();
			u.LongValue = value ^ key;
			return u.DoubleValue;
		}

		public static long GetRandomKey()
		{
			return ObscuredTypeUtility.GetRandomKeyInt64();
		}

	    #endregion

	    #region public - instance methods

	    public override string ToString()
	    {
	        return InternalDecrypt().ToString();
	    }
	    
	    /// <summary>
	    /// As in ObscuredFloat, the fallback uses double ==, so NaN matches only through identical
	    /// stored bits and key.
	    /// </summary>
	    public bool Equals(ObscuredDouble other)
	    {
		    if (value.LongValue == other.value.LongValue && key == other.key)
			    return true;
	        
			return InternalDecrypt() == other.InternalDecrypt();
	    }

	    public override bool Equals(object obj)
	    {
	        if (obj is ObscuredDouble)
	        {
	            return Equals((ObscuredDouble)obj);
	        }

	        return false;
	    }

	    public override int GetHashCode()
	    {
	        return InternalDecrypt().GetHashCode();
	    }
	    
	    #endregion

	    #region operators implicit conversions

	    public static implicit operator ObscuredDouble(double value)
	    {
	        long key = GetRandomKey();
		    ObscuredDouble res = new ObscuredDouble(Encrypt(value, key), key);
	        return res;
	    }

	    public static implicit operator double(ObscuredDouble value)
	    {
			return value.InternalDecrypt();
	    }
	
	    #endregion
	
		/// <summary>
		/// Both fields share offset 0, so the same eight bytes read as either a double or a long.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		public struct DoubleLongUnion
		{
			[FieldOffset(0)]
			[JsonIgnore]
			public double DoubleValue;
			[FieldOffset(0)]
			public long LongValue;
		}
    }

	/// <summary>
	/// Draws every key from UnityEngine.Random, so the keys follow Unity's global random generator.
	/// </summary>
	public static class ObscuredTypeUtility
	{
		public static long GetRandomKeyInt64()
		{
			// The int overload of Random.Range excludes its maximum, so each half lies between
			// int.MinValue and int.MaxValue - 1.
			int low = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
			int high = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
			// low fills the upper 32 bits and high the lower 32. The uint cast stops a negative
			// high from sign-extending. For example, high = -1 becomes 0x00000000FFFFFFFF instead
			// of all ones, which would otherwise overwrite low's bits in the OR.
			return ((long)low << 0x20) | (uint)high;
		}

		public static int GetRandomKeyInt32()
		{
			return UnityEngine.Random.Range(int.MinValue, int.MaxValue);
		}
    }
}
