/*
 * Static helpers for a Unity project, plus a small indexed Tuple<T> container. Deep copies and
 * byte serialization go through BinaryFormatter, and text serialization goes through
 * XmlSerializer. A lazy shuffle, batch GameObject operations and tk2dTextMesh text setters cover
 * scene work. FadeGUIElements fades every colored GUI element under a root with HOTween. It reads
 * and writes each element's color by reflection and records one running tweener per FadableGUI in
 * a shared static table, so a new fade first ends the old one. Zip entries are read as UTF-8 text,
 * CSV text becomes header-keyed dictionaries, and strings are parsed into arrays and enum values.
 */
using LumenWorks.Framework.IO.Csv;
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;
using System.Linq;
using Random = System.Random;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

public static class Utility
{
    /// <summary>
    /// Deep copy made by serializing the whole object graph into memory and reading it back. Every
    /// object in the graph must be serializable or BinaryFormatter throws, and the caller has to
    /// cast the result.
    /// </summary>
    public static object Clone(this object obj)
    {
        BinaryFormatter binaryFormatter = new BinaryFormatter();
        MemoryStream memoryStream = new MemoryStream();

        binaryFormatter.Serialize(memoryStream, obj);
        memoryStream.Position = 0;

        return binaryFormatter.Deserialize(memoryStream);
    }

    /// <summary>
    /// The method is an iterator, so the source is read only when enumeration starts. Each element
    /// is yielded exactly once.
    /// </summary>
    public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source, Random rng)
    {
        var elements = source.ToArray();
        for (var i = elements.Length - 1; i >= 0; i--)
        {
            // Swap element "i" with a random earlier element it (or itself)
            // ... except we don't really need to swap it fully, as we can
            // return it immediately, and afterwards it's irrelevant.
            var swapIndex = rng.Next(i + 1);
            yield return elements[swapIndex];
            // The not-yet-returned element at i moves into the used slot. For [a,b,c], if the
            // first pick is 0, a is yielded and the array becomes [c,b,c], so indices 0..1 still
            // hold b and c.
            elements[swapIndex] = elements[i];
        }
    }

    public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
    {
        var elements = source.ToArray();
        for (var i = elements.Length - 1; i >= 0; i--)
        {
            // Swap element "i" with a random earlier element it (or itself)
            // ... except we don't really need to swap it fully, as we can
            // return it immediately, and afterwards it's irrelevant.
            var swapIndex = UnityEngine.Random.Range(0, i + 1);
            yield return elements[swapIndex];
            elements[swapIndex] = elements[i];
        }
    }

    public static void EnableDisableObjects(this IEnumerable<GameObject> objs, bool enable)
    {
        foreach (GameObject obj in objs)
        {
            obj.SetActive(enable);
        }
    }

    public static void DestroyObjects(this IEnumerable<GameObject> objs, float delay)
    {
        // The sequence is copied to a list first, so a lazy source is fully read before any
        // destruction is scheduled.
        var objList = objs.ToList();

        foreach (var obj in objList)
        {
            GameObject.Destroy(obj,delay);
        }
    }

    /// <summary>
    /// Returns the index of the highest set bit, which is the layer number for a single-layer mask.
    /// For value 8 (binary 1000) the loop shifts four times, so num is 4 and the result is 3. An
    /// empty mask, or one with bit 31 set (a negative value), gives -1.
    /// </summary>
    public static int IntValue(this LayerMask layerMask)
    {
        int value = layerMask.value;
        if (value <= 0)
            return -1;
        int num = 0;
        while (value > 0)
        {
            value = value >> 1;
            ++num;
        }
        return num - 1;
    }
    public static T CastExplicit<T>(this object obj)
    {
        // An unboxing cast needs the exact boxed type, or an enum's underlying type, or it throws
        // InvalidCastException.
        return (T)obj;
    }
    public static void SetFormattedText(this tk2dTextMesh textMesh, string format, params object[] args)
    {
	    textMesh.text = string.Format(format,args);
	    textMesh.Commit();
    }
    public static void SetPlainText(this tk2dTextMesh textMesh, object text)
    {
	    textMesh.text = text.ToString();
	    textMesh.Commit();
    }
    /// <summary>
    /// With checkLocalization, a Localizer cached on the text mesh or found on its GameObject takes
    /// the value as its single parameter, and the text is not set here. The found component is
    /// stored back on the mesh for later calls. Without one, the text is set and committed
    /// directly.
    /// </summary>
    public static void SetText(this tk2dTextMesh textMesh, object text, bool checkLocalization = false)
    {
	    if(checkLocalization)
        {
            var localizer = textMesh.Localizer ?? textMesh.GetComponent<Localizer>();
		    if(localizer != null)
		    {
			    textMesh.Localizer = localizer;
                localizer.SetParametes(new object[1] { text } );
		    }
		    else
		    {
			    textMesh.text = text.ToString();
			    textMesh.Commit();
		    }
	    }
	    else
	    {
		    textMesh.text = text.ToString();
		    textMesh.Commit();
	    }

    }

    /// <summary>
    /// Vector3 is a struct, so this changes a copy and returns it, leaving the caller's variable as
    /// it was. The index must be 0, 1 or 2, otherwise the Vector3 indexer throws.
    /// </summary>
    public static Vector3 SetAxisValue(this Vector3 vector, int axisIndex, float value)
    {
        vector[axisIndex] = value;
        return vector;
    }

    public static Vector3 SetAxisValue(this Vector3 vector, Axis axis, float value)
    {
        return vector.SetAxisValue((int)axis, value);
    }

    /// <summary>
    /// Range with int arguments excludes the maximum, so any index from 0 to Length-1 can come out.
    /// An empty array throws.
    /// </summary>
    public static T GetRandomElement<T>(this T[] array)
    {
        return array[UnityEngine.Random.Range(0, array.Length)];
    }

    /// <summary>
    /// The element must have a public property named color of type Color. Otherwise the property
    /// lookup is null and the call throws.
    /// </summary>
    public static void SetColorProperty(object element, Color color)
    {
        var prop = element.GetType().GetProperty("color");
        prop.SetValue(element, color, null);
    }

    public static Color GetTk2dGUIColor(object element)
    {
        var prop = element.GetType().GetProperty("color");
        return prop.GetValue(element, null).CastExplicit<Color>();
    }

    /// <summary>
    /// Holds the latest fade tweener for each FadableGUI, keyed by its instance ID.
    /// </summary>
    private static Dictionary<int, Tweener> _currentFadeTweenersTable = new Dictionary<int, Tweener>();
    /// <summary>
    /// A non-null tweener replaces the stored one after killing the old one, so each component has
    /// only one fade running. A null tweener finishes any stored tweener by jumping it to its end
    /// and then kills it, but leaves the entry in the table.
    /// </summary>
    private static void AddRemoveFadeTweener(FadableGUI fadeComponent, Tweener tweener)
    {
        int tableEntryid = fadeComponent.GetInstanceID();
        if (tweener != null)
        {
            if (!_currentFadeTweenersTable.ContainsKey(tableEntryid))
            {
                _currentFadeTweenersTable[tableEntryid] = tweener;
            }
            else
            {
                var oldTweener = _currentFadeTweenersTable[tableEntryid];
                if (oldTweener != null)
                {
                    oldTweener.Pause();
                    oldTweener.Kill();
                }
                _currentFadeTweenersTable[tableEntryid] = tweener;
            }
        }
        else
        {
            if (!_currentFadeTweenersTable.ContainsKey(tableEntryid)) return;

            var oldTweener = _currentFadeTweenersTable[tableEntryid];
            if (oldTweener != null)
            {
                oldTweener.Pause();
                oldTweener.Complete();
                oldTweener.Kill();
            }
        }
    }
    /// <summary>
    /// Covers text meshes, sprites, progress bars and UI images under the root, including inactive
    /// ones. Each fade runs from the original color with alpha 0 up to that color when fading in,
    /// or from the original color down to alpha 0 when fading out.
    /// </summary>
    public static void FadeGUIElements(this GameObject elementsRoot, bool fadeOut, float duration = 0.3f, float delay = 0f)
    {
        List<MonoBehaviour> elements = new List<MonoBehaviour>();
        elements.AddRange(elementsRoot.GetComponentsInChildren<tk2dTextMesh>(true));
        elements.AddRange(elementsRoot.GetComponentsInChildren<tk2dBaseSprite>(true));
        elements.AddRange(elementsRoot.GetComponentsInChildren<ShaderProgressBar>(true));
        elements.AddRange(elementsRoot.GetComponentsInChildren<UnityEngine.UI.Image>(true));
        
        FadableGUI[] fadeComponents = new FadableGUI[elements.Count];

        for (int i = 0; i < elements.Count; i++)
        {
            var element = elements[i];
            var fadeComponent = element.GetComponent<FadableGUI>();
            // OriginalColor is recorded only when a FadableGUI is first added, so later fades
            // return to the color seen the first time, not a half-faded one.
            if (fadeComponent == null)
            {
                fadeComponent = element.gameObject.AddComponent<FadableGUI>();
                fadeComponent.OriginalColor = GetTk2dGUIColor(element);
            }
            fadeComponents[i] = fadeComponent;
        }
        for (int i = 0; i < fadeComponents.Length; i++)
        {
            // Running fades are finished before new ones start, so elements settle and no two
            // tweens change one color at once.
            AddRemoveFadeTweener(fadeComponents[i],null);
        }
        if(!fadeOut)
        {
            // The root has to be active for the fade-in to be seen. If there are no elements, no
            // tween runs, so a fade-out never deactivates the root.
            elementsRoot.SetActive(true);
        }
       for (int i = 0; i < elements.Count; i++)
        {
            var element = elements[i];
            var fadeComponent = fadeComponents[i];
            Color orgColor = fadeComponent.OriginalColor;

            Color startingColor = orgColor;
            if(!fadeOut)
            {
                startingColor.a = 0;
            }
            Color toColor = orgColor;
            toColor.a = fadeOut ? 0 : toColor.a;

           // The starting color is applied in OnStart, so during the delay elements keep their
           // current color. Every tween's OnComplete sets the root's active state, so the state is
           // set once per element.
           var t = HOTween.To(element, duration, new TweenParms().Prop("color", toColor).Delay(delay).OnStart(()=>
            {
                SetColorProperty(element,startingColor);
            }).OnComplete(() => 
            {
                elementsRoot.SetActive(!fadeOut);
            }));
            
            AddRemoveFadeTweener(fadeComponent,t);
       }
    }

    public static string GetZipFileContent(ZipFile zipFile,string fileName)
    {
        // The true argument makes the name match ignore case. A missing entry gives an empty
        // string, not an exception.
        int index = zipFile.FindEntry(fileName, true);
        if (index < 0)
            return string.Empty;
        byte[] buffer = new byte[4096];
        // One decoder for the whole entry keeps a character split across two reads whole.
        Decoder decoder = Encoding.UTF8.GetDecoder();
        // Sized to the most characters a full buffer can decode to, so GetChars always has room.
        char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
        StringBuilder sb = new StringBuilder();
        using (Stream stream = zipFile.GetInputStream(index))
        {
            int bytesRead = stream.Read(buffer, 0, buffer.Length);
            while (bytesRead > 0)
            {
                sb.Append(chars, 0, decoder.GetChars(buffer, 0, bytesRead, chars, 0));
                bytesRead = stream.Read(buffer, 0, buffer.Length);
            }
        }
        return sb.ToString();
    }

    public static Dictionary<string, string> GetNameValueTableForRow(string csvContent, int rowIndex)
    {
        Dictionary<string, string> nameValueTable = new Dictionary<string, string>();
        using (CsvReader reader = new CsvReader(new StringReader(csvContent), true))
        {
            var fieldCount = reader.FieldCount;
            string[] headers = reader.GetFieldHeaders();
            // The header line is row 0, so rowIndex 1 is the first data row; a row the content
            // does not have gives an empty table.
            for (int row = 0; row < rowIndex; row++)
            {
                if (!reader.ReadNextRecord())
                    return nameValueTable;
            }
            for (int i = 0; i < fieldCount; i++)
            {
                // With duplicate header names, the later column's value overwrites the earlier one
                // in the table.
                nameValueTable[headers[i]] = reader[i];
            }
        }

        return nameValueTable;
    }

    /// <summary>
    /// Opens the reader with the first line as headers and turns each later record into its own
    /// header-to-value table. Content with only a header line gives an empty list.
    /// </summary>
    public static List<Dictionary<string, string>> GetNameValueTableListForAllRows(string csvContent)
    {
        var nameValueTableList = new List<Dictionary<string, string>>();
        using (CsvReader reader = new CsvReader(new StringReader(csvContent), true))
        {
            var fieldCount = reader.FieldCount;
            var headers = reader.GetFieldHeaders();
            while (reader.ReadNextRecord())
            {
                var nameValueTable = new Dictionary<string, string>();
                for (int i = 0; i < fieldCount; i++)
                {
                    nameValueTable[headers[i]] = reader[i];
                }
                nameValueTableList.Add(nameValueTable);
            }
        }

        return nameValueTableList;
    }

    public static T[] GetArrayFromString<T>(this string str, Func<string, T> parser)
    {
        // Only space characters are removed before splitting on commas. For "1, 2,3" the parser
        // gets "1", "2" and "3". An empty string or a trailing comma passes an empty part to the
        // parser.
        str = str.Replace(" ", string.Empty);
        string[] strArray = str.Split(new char[1] { ',' });
        T[] array = new T[strArray.Length];
        for (int index = 0; index < strArray.Length; ++index)
        {
            string part = strArray[index];
            array[index] = parser(part);
        }
        return array;
    }

    /// <summary>
    /// Spaces are dropped and case is ignored on both sides, so "big sword" matches a member named
    /// BigSword. A non-enum T or an unmatched name gives null.
    /// </summary>
    public static T? EnumNameFromString<T>(string str) where T : struct
    {
        if (!typeof(T).IsEnum)
            return new T?();
        string name = str.Replace(" ", string.Empty).ToUpper();
        foreach (T enumValue in Enum.GetValues(typeof(T)))
        {
            if (enumValue.ToString().ToUpper() == name)
                return enumValue;
        }
        return new T?();
    }

    public static int? EnumValueFromString<T>(string str) where T : struct
    {
        if (!typeof(T).IsEnum)
            return new int?();
        string name = str.Replace(" ", string.Empty).ToUpper();
        foreach (T enumValue in Enum.GetValues(typeof(T)))
        {
            if (enumValue.ToString().ToUpper() == name)
                return enumValue.CastExplicit<int>();
        }
        return new int?();
    }

    public static byte[] CustomeTypeSerializeMethod<T>(object customObject)
    {
        // The cast throws InvalidCastException if customObject is not a T. ToArray returns every
        // byte written.
        T obj = (T)customObject;
        BinaryFormatter binaryFormatter = new BinaryFormatter();
        MemoryStream memoryStream = new MemoryStream();
        binaryFormatter.Serialize(memoryStream, obj);
        memoryStream.Position = 0L;
        return memoryStream.ToArray();
    }

    public static object CustomeTypeDeserializeMethod<T>(byte[] serializedCustomObject)
    {
        BinaryFormatter binaryFormatter = new BinaryFormatter();
        MemoryStream memoryStream = new MemoryStream(serializedCustomObject);
        // The deserialized object is cast to T, which throws if the bytes hold another type. It is
        // then returned boxed as object.
        return (T)binaryFormatter.Deserialize(memoryStream);
    }

    public static string SerilizeObjectAsText<T>(T customObject)
    {
        // XmlSerializer needs a public type with a parameterless constructor. Because StringWriter
        // reports UTF-16, the XML declaration names that encoding.
        var serializer = new XmlSerializer(typeof(T));
        using (var sww = new StringWriter())
        {
            serializer.Serialize(sww, customObject);
            return sww.ToString();
        }
    }

    public static T DeserializeObjectFromText<T>(string serializedCustomObject)
    {
        var serializer = new XmlSerializer(typeof(T));
        using (var reader = new StringReader(serializedCustomObject))
        using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { XmlResolver = null }))
        {
            return (T)serializer.Deserialize(xmlReader);
        }
    }

    public static void DoActionOverElements<T>(this IEnumerable<T> enumerable,Action<T> action)
    {
        foreach(var element in enumerable)
        {
            action.Invoke(element);
        }
    }
    
}

/// <summary>
/// Fixed-length array wrapper whose x, y, z and w properties stand for indices 0 to 3. A lookup
/// past the length throws IndexOutOfRangeException.
/// </summary>
[Serializable]
public class Tuple<T>
    {
        T[] _values = new T[0];

        public Tuple(int dimension)
        {
            _values = new T[dimension];
        }

        /// <summary>
        /// The array is kept as given, not copied, so a caller who passes an array shares it. For
        /// Tuple&lt;int&gt;, new Tuple&lt;int&gt;(3) calls the dimension constructor and makes
        /// three zeros, not a one-value tuple.
        /// </summary>
        public Tuple(params T[] values)
        {
            _values = values;
        }

        public T this[int index]
        {
            get
            {
                if (index >= _values.Length) throw new IndexOutOfRangeException();
                return _values[index];
            }

            set
            {
                if (index >= _values.Length) throw new IndexOutOfRangeException();
                _values[index] = value;
            }
        }

        public T x
        {
            get
            {
                if (0 >= _values.Length) throw new IndexOutOfRangeException();
                return _values[0];
            }

            set
            {
                if (0 >= _values.Length) throw new IndexOutOfRangeException();
                _values[0] = value;
            }
        }

        public T y
        {
            get
            {
                if (1 >= _values.Length) throw new IndexOutOfRangeException();
                return _values[1];
            }

            set
            {
                if (1 >= _values.Length) throw new IndexOutOfRangeException();
                _values[1] = value;
            }
        }

        public T z
        {
            get
            {
                if (2 >= _values.Length) throw new IndexOutOfRangeException();
                return _values[2];
            }

            set
            {
                if (2 >= _values.Length) throw new IndexOutOfRangeException();
                _values[2] = value;
            }
        }

        public T w
        {
            get
            {
                if (3 >= _values.Length) throw new IndexOutOfRangeException();
                return _values[3];
            }

            set
            {
                if (3 >= _values.Length) throw new IndexOutOfRangeException();
                _values[3] = value;
            }
        }

        public override string ToString()
        {
            // Produces text such as "(1, 2, 3)". A null element makes v.ToString() throw.
            return string.Format("({0})", string.Join(", ", _values.Select(v => v.ToString()).ToArray()));
        }
    }
