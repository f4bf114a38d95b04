/*
 * Wraps a generic enumerator of string-keyed JsonData pairs so that they can be walked through the
 * non-generic IDictionaryEnumerator interface. Every member forwards to the wrapped enumerator, so
 * the order, the position and the Reset behaviour all come from it.
 */
using System.Collections;
using System.Collections.Generic;


namespace LitJson
{
	internal class OrderedDictionaryEnumerator: IDictionaryEnumerator
	{
		IEnumerator <KeyValuePair <string, JsonData>> list_enumerator;


		public object Current {
			get { return Entry; }
		}

		/// <summary>
		/// Builds a new DictionaryEntry from the wrapped enumerator's current pair on every read.
		/// </summary>
		public DictionaryEntry Entry {
			get {
				KeyValuePair <string, JsonData> curr =
					list_enumerator.Current;
				return new DictionaryEntry (curr.Key, curr.Value);
			}
		}

		public object Key {
			get { return list_enumerator.Current.Key; }
		}

		public object Value {
			get { return list_enumerator.Current.Value; }
		}


		public OrderedDictionaryEnumerator (
			IEnumerator <KeyValuePair <string, JsonData>> enumerator)
		{
			list_enumerator = enumerator;
		}


		public bool MoveNext ()
		{
			return list_enumerator.MoveNext ();
		}

		public void Reset ()
		{
			list_enumerator.Reset ();
		}
	}
}
