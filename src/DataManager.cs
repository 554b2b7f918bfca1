/*
 * Loads data objects from text assets under Resources/Data and caches each result by path in a
 * singleton. Assets are deserialized as JSON, with enums read as strings, or as BSON, according to
 * fileFormat. Load returns a cached object when one exists; otherwise it reads and deserializes
 * the asset, unloads it, and caches any non-null result. PreLoad lets callers supply the asset
 * themselves and overwrites any cached entry. The Binary format makes Deserialize throw.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Bson;
using UnityEngine;

public class DataManager
{
	public enum FileFormat
	{
		Json,
		Bson,
		Binary
	}

	public const string BaseDirectory = "Data";

	public FileFormat fileFormat = FileFormat.Json;

	public DataManager() { }

	public static DataManager Instance
	{
		get { return Nested.instance; }
	}

	private class Nested
	{
		internal static readonly DataManager instance;

		/// <summary>
		/// The static constructor creates the single instance the first time Instance is read.
		/// </summary>
		static Nested()
		{
			instance = new DataManager();
		}
	}

	private StringEnumConverter stringEnumConverter = new StringEnumConverter();

	private Dictionary<string, object> dataDictionary = new Dictionary<string, object>();

	public object Load(string path, System.Type type)
	{
		if (dataDictionary.ContainsKey(path))
		{
			object tempData = dataDictionary[path];
			System.Type tempType = tempData.GetType();
			// The types must match exactly, so a cached subclass object requested as its base type
			// returns null.
			if (tempType != type)
			{
				Debug.LogErrorFormat("Type not match, loaded={0}, expected={1}", tempData.GetType(), type);
				return null;
			}
			return tempData;
		}

		object data = LoadData(path, type);
		// Cached on first successful load, so later calls never read the asset again.
		if (data != null)
		{
			dataDictionary.Add(path, data);
		}
		return data;
	}

	public T Load<T>(string path)
	{
		// A null result from Load, such as a missing file or a type mismatch, throws when T is a
		// value type.
		return (T)Load(path, typeof(T));
	}

	private object LoadData(string path, System.Type type)
	{
		return LoadFromResources(path, type);
	}

	private object LoadFromResources(string path, System.Type type)
	{
		string fullPath = string.Format("{0}/{1}", BaseDirectory, path);
		TextAsset asset = Resources.Load<TextAsset>(fullPath);
		if (asset == null)
		{
			Debug.LogErrorFormat("File {0} is not found.", fullPath);
			return null;
		}

		object data = Deserialize(asset, type);
		// The asset is released right after deserialization, since only the resulting object is
		// kept.
		Resources.UnloadAsset(asset);
		return data;
	}

	public void PreLoad(string path, System.Type type, TextAsset asset)
	{
		object data = Deserialize(asset, type);
		if (dataDictionary.ContainsKey(path))
		{
			Debug.LogWarningFormat("Replace data {0}", path);
		}

		// Indexer assignment replaces a duplicate path, where the Add call in Load would throw.
		dataDictionary[path] = data;
	}

	private object Deserialize(TextAsset asset, System.Type type)
	{
		object data = null;
		if (fileFormat == FileFormat.Json)
		{
			string text = asset.text;
			data = JsonConvert.DeserializeObject(text, type, stringEnumConverter);
		}
		else if (fileFormat == FileFormat.Bson)
		{
			using (MemoryStream ms = new MemoryStream(asset.bytes))
			{
				using (BsonReader reader = new BsonReader(ms))
				{
					// Unlike the JSON path, this serializer is not given the string enum
					// converter.
					JsonSerializer serializer = new JsonSerializer();
					data = serializer.Deserialize(reader, type);
				}
			}
		}
		else
		{
			throw new System.ApplicationException("Unsupported FileFormat");
		}
		return data;
	}
}
