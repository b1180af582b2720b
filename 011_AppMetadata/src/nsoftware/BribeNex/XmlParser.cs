/*
 * Wraps an SgmlMarkupReader behind the ISchemaEditor interface; the reader receives this object
 * twice when it is built and is set to build a tree, normalize newlines and validate. Text goes in
 * through ParseText, attributes and path lookups come back through the item and select methods,
 * and Reset calls the reader's Finish. Each ISchemaEditor method forwards to a differently named
 * method on the optional IEXMLpEvents handler, for example AddColumn to StartElement and
 * AlterColumn to EndElement. In most calls, ArchiveException from the reader becomes
 * BribeNexException.
 */
using System;
using App.Metadata;

namespace nsoftware.BribeNex {
	internal class XmlParser : ISchemaEditor, IDisposable {
			/// <summary>
			/// Builds a parser with no event handler, so every ISchemaEditor call is dropped.
			/// </summary>
			public XmlParser() : this(null) {
			}


		SgmlMarkupReader reader = null;
		IEXMLpEvents eas = null;

		public XmlParser(IEXMLpEvents events) {
			eas = events;
			// An ArchiveException during setup is swallowed; if the reader's constructor itself
			// threw, reader stays null.
			try {
				this.reader = new SgmlMarkupReader(this, this);
				this.reader.SetBuildTree(true);
				this.reader.SetNormalizeNewlines(true);
				this.reader.SetValidating(true);
				this.reader.ValidateXPath("");
			} catch (ArchiveException) {
			}
		}


		public void Dispose() {
			// Setting reader to null makes a second Dispose harmless; the other members use reader
			// without a check, so they must be called before Dispose.
			if (reader != null) {
				reader.Close();
				reader = null;
			}
		}


		public void SetOption(bool enabled) {
			try {
				this.reader.SetBuildTree(enabled);
			} catch (ArchiveException e) {
				// Reader failures reach callers as BribeNexException, with the original kept as the
				// inner exception.
				throw new BribeNexException(e);
			}
		}


		public int GetItemCount() {
			// The item methods index into the reader's current attribute list and cast each entry
			// to XmlAttribute2; ArchiveException is not wrapped here, and index must be below
			// GetItemCount.
			int ret = reader.GetAttributes().Count;
			return ret;
		}


		public string GetItemName(int index) {
			string ret = ((XmlAttribute2) this.reader.GetAttributes()[index]).GetKey();
			return ret;
		}


		public string GetItemValue(int index) {
			// Returns the entry's GetPrefix result, while GetItemName uses GetKey and GetItemType
			// uses GetValue.
			string ret = ((XmlAttribute2) this.reader.GetAttributes()[index]).GetPrefix();
			return ret;
		}


		public string GetItemType(int index) {
			string ret = ((XmlAttribute2) this.reader.GetAttributes()[index]).GetValue();
			return ret;
		}


		public string SelectSingle(string path) {
			try {
				return this.reader.GetAttributeValue(path);
			} catch (ArchiveException e) {
				throw new BribeNexException(e);
			}
		}


		public string SelectText(string path) {
			try {
				return this.reader.SelectText(path);
			} catch (ArchiveException e) {
				throw new BribeNexException(e);
			}
		}


		public void ParseText(string text) {
			try {
				this.reader.ParseString(text);
			} catch (ArchiveException e) {
				throw new BribeNexException(e);
			}
		}


		public void Reset() {
			try {
				reader.Finish();
			} catch (ArchiveException e) {
				throw new BribeNexException(e);
			}
		}




		public virtual void AddBinary(byte[] data) {
			// Each callback from here on does nothing when no handler was given.
			if (eas != null)
				eas.Binary(data);
		}

		public virtual void AddTable(string text) {
			if (eas != null)
				eas.Text(text);
		}

		public virtual void AddColumn(string name, string id, string val, bool broken) {
			if (eas != null)
				eas.StartElement(name, id, val, broken);
		}

		public virtual void DropTable(string text) {
			if (eas != null)
				eas.Comment(text);
		}

		public virtual void SetPrecision(int xmlType, string indexName) {
			if (eas != null)
				eas.Error(xmlType, indexName);
		}

		public virtual void AddIndex(string indexName, string[] elementNames) {
			if (eas != null)
				eas.ProcessingInstruction(indexName, elementNames);
		}

		public virtual void DropIndex(string indexName) {
			if (eas != null)
				eas.Ready(indexName);
		}

		public virtual void DropColumn(string text) {
			if (eas != null)
				eas.Skipped(text);
		}

		public virtual void DropView(string text) {
			if (eas != null)
				eas.Notification(text);
		}

		public virtual void RenameTable(string indexName, string id) {
			if (eas != null)
				eas.EntityReference(indexName, id);
		}

		public virtual void AlterColumn(string name, string id, string val, bool broken) {
			if (eas != null)
				eas.EndElement(name, id, val, broken);
		}

		public virtual void RenameColumn(string indexName, string id) {
			if (eas != null)
				eas.Warning(indexName, id);
		}


	}
}
