/*
 * Maps a row number to a value for a table column in three forms. The first covers ranges of rows
 * that share one value, the second a dense list starting at rowStart, and the third ranges whose
 * value is interpolated between a start and an end value. Each GetValue falls back to defaultValue
 * when no range or list slot covers the row. For struct columns that fallback reads
 * defaultValue.Value, which throws InvalidOperationException when defaultValue is null.
 */
using System;
using System.Collections.Generic;

namespace Gravity
{
	public class DataColumn<T> : IDataColumn<T> where T : struct
	{
		public T? defaultValue;
		public List<Entry> entryList;

		/// <summary>
		/// Find returns the first entry whose inclusive range holds the row, so where ranges
		/// overlap the earlier entry wins. For example, with entries for rows 1–5 and 4–9, row 4
		/// gets the first entry's value, and row 10 falls through to the default.
		/// </summary>
		public T GetValue(long row)
		{
			Entry entry = null;
			if (entryList != null)
			{
				entry = entryList.Find(x => row >= x.rowStart && row <= x.rowEnd);
			}

			if (entry == null)
			{
				return defaultValue.Value;
			}
			return entry.value;
		}

		public class Entry
		{
			public int rowStart;
			public int rowEnd;
			public T value;
		}
	}

	public class ObjectDataColumn<T> : IDataColumn<T> where T : class
	{
		public T defaultValue;
		public List<Entry> entryList;

		/// <summary>
		/// The lookup is the same as in DataColumn, but the fallback is defaultValue itself, which
		/// may be null.
		/// </summary>
		public T GetValue(long row)
		{
			Entry entry = null;
			if (entryList != null)
			{
				entry = entryList.Find(x => row >= x.rowStart && row <= x.rowEnd);
			}

			if (entry == null)
			{
				return defaultValue;
			}
			return entry.value;
		}

		public class Entry
		{
			public int rowStart;
			public int rowEnd;
			public T value;
		}
	}

	public class ListObjectDataColumn<T> : IDataColumn<T> where T : class
	{
		public T defaultValue;
		public int rowStart;
		public List<T> valueList;

		public T GetValue(long row)
		{
			// The long row is narrowed to int before the list lookup. The range columns instead
			// compare the long row against int bounds.
			return GetValue((int)row);
		}

		public T GetValue(int row)
		{
			// For example, rowStart 100 and a three-item list cover rows 100 to 102. Row 101 gives
			// index 1, while rows 99 and 103 fall outside and return the default.
			int index = row - rowStart;
			
			if (valueList == null)
			{
				return defaultValue;
			}
			if (index < 0 || index >= valueList.Count)
			{
				return defaultValue;
			}
			return valueList[index];
		}
	}
	
	public class ListDataColumn<T> : IDataColumn<T> where T : struct
	{
		public T? defaultValue;
		public int rowStart;
		public List<T> valueList;

		public T GetValue(long row)
		{
			return GetValue((int)row);
		}

		/// <summary>
		/// This is the same dense lookup as ListObjectDataColumn, except that a null list or an
		/// out-of-range row reads defaultValue.Value.
		/// </summary>
		public T GetValue(int row)
		{
			int index = row - rowStart;
			
			if (valueList == null)
			{
				return defaultValue.Value;
			}
			if (index < 0 || index >= valueList.Count)
			{
				return defaultValue.Value;
			}
			return valueList[index];
		}
	}

	public abstract class LerpDataColumn<T> : IDataColumn<T> where T : struct
	{
		public T? defaultValue;
		public List<Entry> entryList;

		/// <summary>
		/// Ranges are matched as in DataColumn, with the first match winning. The row's position
		/// inside the range then becomes t, from 0 to 1, for GetInterpolatedValue.
		/// </summary>
		public T GetValue(long row)
		{
			Entry entry = null;
			if (entryList != null)
			{
				entry = entryList.Find(x => row >= x.rowStart && row <= x.rowEnd);
			}

			if (entry == null)
			{
				return defaultValue.Value;
			}
			
			// For example, rowStart 10, rowEnd 20 and row 15 give t = 0.5. A one-row range, where
			// rowEnd equals rowStart, gives t = 0 and so the start value.
			float t = entry.rowEnd == entry.rowStart ? 0f : (float)(row - entry.rowStart) / (float)(entry.rowEnd - entry.rowStart);
			T res = GetInterpolatedValue(entry.startValue, entry.endValue, t);
			return res;
		}

		/// <summary>
		/// Subclasses blend start and end by t, which is 0 at rowStart and 1 at rowEnd.
		/// </summary>
		protected abstract T GetInterpolatedValue(T start, T end, float t);

		public class Entry
		{
			public int rowStart;
			public int rowEnd;
			public T startValue;
			public T endValue;
		}
	}

	public class IntDataColumn : LerpDataColumn<int>
	{
		protected override int GetInterpolatedValue(int start, int end, float t)
		{
			// Math.Round rounds halves to even by default. So start 0, end 5 and t 0.5 give 2.5,
			// which rounds to 2, while end 7 gives 3.5, which rounds to 4.
			return (int)Math.Round((1f - t) * start + t * end);
		}
	}

	public class FloatDataColumn : LerpDataColumn<float>
	{
		protected override float GetInterpolatedValue(float start, float end, float t)
		{
			// There is no rounding here: start 2, end 4 and t 0.25 give 2.5.
			return (1f - t) * start + t * end;
		}
	}

}
