using System.Collections;

namespace QuadeRix
{
	/// <summary>
	/// The control record (EDI_DC40) of an IDoc that IdocConnector writes and RfcServer fills from
	/// the control row: one text value per field, read and set through the accessors its callers
	/// name (the comment of each pair gives its field).
	/// </summary>
	internal class SettingsBag
	{
		private Hashtable fields = new Hashtable();

		/// <summary>
		/// A shallow copy of the table, so callers can iterate it while the original changes.
		/// </summary>
		internal static object CloneTable<T0>(T0 table, int key1, char key2) where T0 : Hashtable
		{
			return table.Clone();
		}

		/// <summary>Empties every field.</summary>
		public void ResetAll()
		{
			fields.Clear();
		}

		// The names IdocSchemaGenerator reads IDOCTYP and CIMTYP under; each field's setter below
		// also stands under the name IdocSchemaGenerator sets it with.
		public string S()
		{
			return GetSource();
		}

		public string H()
		{
			return GetFrameworkLabel();
		}

		private string Read(string field)
		{
			object value = fields[field];
			return (value == null) ? "" : (string)value;
		}

		// TABNAM
		public string GetSpan()
		{
			return Read("TABNAM");
		}

		public void SetSpan(string value)
		{
			fields["TABNAM"] = value;
		}

		public void JY(string value)
		{
			SetSpan(value);
		}

		// MANDT
		public string GetKind()
		{
			return Read("MANDT");
		}

		public void SetKind(string value)
		{
			fields["MANDT"] = value;
		}

		public void dB(string value)
		{
			SetKind(value);
		}

		// DOCNUM
		public string GetVersion()
		{
			return Read("DOCNUM");
		}

		public void SetVersion(string value)
		{
			fields["DOCNUM"] = value;
		}

		public void du(string value)
		{
			SetVersion(value);
		}

		// DOCREL
		public string GetName()
		{
			return Read("DOCREL");
		}

		public void SetName(string value)
		{
			fields["DOCREL"] = value;
		}

		public void dQ(string value)
		{
			SetName(value);
		}

		// STATUS
		public string GetFlag()
		{
			return Read("STATUS");
		}

		public void SetFlag(string value)
		{
			fields["STATUS"] = value;
		}

		public void Ji(string value)
		{
			SetFlag(value);
		}

		// DIRECT
		public string GetTag()
		{
			return Read("DIRECT");
		}

		public void SetTag(string value)
		{
			fields["DIRECT"] = value;
		}

		public void di(string value)
		{
			SetTag(value);
		}

		// OUTMOD
		public string GetUser()
		{
			return Read("OUTMOD");
		}

		public void SetUser(string value)
		{
			fields["OUTMOD"] = value;
		}

		public void dC(string value)
		{
			SetUser(value);
		}

		// EXPRSS
		public string GetPath()
		{
			return Read("EXPRSS");
		}

		public void SetPath(string value)
		{
			fields["EXPRSS"] = value;
		}

		public void dO(string value)
		{
			SetPath(value);
		}

		// TEST
		public string GetCursor()
		{
			return Read("TEST");
		}

		public void SetCursor(string value)
		{
			fields["TEST"] = value;
		}

		public void JB(string value)
		{
			SetCursor(value);
		}

		// IDOCTYP
		public string GetSource()
		{
			return Read("IDOCTYP");
		}

		public void SetSource(string value)
		{
			fields["IDOCTYP"] = value;
		}

		public void dY(string value)
		{
			SetSource(value);
		}

		// CIMTYP
		public string GetFrameworkLabel()
		{
			return Read("CIMTYP");
		}

		public void SetHost(string value)
		{
			fields["CIMTYP"] = value;
		}

		public void Bf(string value)
		{
			SetHost(value);
		}

		// MESTYP
		public string GetLabel()
		{
			return Read("MESTYP");
		}

		public void SetLabel(string value)
		{
			fields["MESTYP"] = value;
		}

		public void ds(string value)
		{
			SetLabel(value);
		}

		// MESCOD
		public string GetUrl()
		{
			return Read("MESCOD");
		}

		public void SetUrl(string value)
		{
			fields["MESCOD"] = value;
		}

		public void dd(string value)
		{
			SetUrl(value);
		}

		// MESFCT
		public string GetData()
		{
			return Read("MESFCT");
		}

		public void SetData(string value)
		{
			fields["MESFCT"] = value;
		}

		public void dJ(string value)
		{
			SetData(value);
		}

		// STD
		public string GetRange()
		{
			return Read("STD");
		}

		public void SetRange(string value)
		{
			fields["STD"] = value;
		}

		public void Ju(string value)
		{
			SetRange(value);
		}

		// STDVRS
		public string GetLink()
		{
			return Read("STDVRS");
		}

		public void SetLink(string value)
		{
			fields["STDVRS"] = value;
		}

		public void JO(string value)
		{
			SetLink(value);
		}

		// STDMES
		public string GetLimit()
		{
			return Read("STDMES");
		}

		public void SetLimit(string value)
		{
			fields["STDMES"] = value;
		}

		public void JQ(string value)
		{
			SetLimit(value);
		}

		// SNDPOR
		public string GetExtra()
		{
			return Read("SNDPOR");
		}

		public void SetExtra(string value)
		{
			fields["SNDPOR"] = value;
		}

		public void dR(string value)
		{
			SetExtra(value);
		}

		// SNDPRT
		public string GetScope()
		{
			return Read("SNDPRT");
		}

		public void SetScope(string value)
		{
			fields["SNDPRT"] = value;
		}

		public void dV(string value)
		{
			SetScope(value);
		}

		// SNDPFC
		public string GetValue()
		{
			return Read("SNDPFC");
		}

		public void SetValue(string value)
		{
			fields["SNDPFC"] = value;
		}

		public void dx(string value)
		{
			SetValue(value);
		}

		// SNDPRN
		public string GetAlias()
		{
			return Read("SNDPRN");
		}

		public void SetAlias(string value)
		{
			fields["SNDPRN"] = value;
		}

		public void df(string value)
		{
			SetAlias(value);
		}

		// SNDSAD
		public string GetMark()
		{
			return Read("SNDSAD");
		}

		public void SetMark(string value)
		{
			fields["SNDSAD"] = value;
		}

		public void dZ(string value)
		{
			SetMark(value);
		}

		// SNDLAD
		public string GetFormat()
		{
			return Read("SNDLAD");
		}

		public void SetFormat(string value)
		{
			fields["SNDLAD"] = value;
		}

		public void dt(string value)
		{
			SetFormat(value);
		}

		// RCVPOR
		public string GetToken()
		{
			return Read("RCVPOR");
		}

		public void SetToken(string value)
		{
			fields["RCVPOR"] = value;
		}

		public void dM(string value)
		{
			SetToken(value);
		}

		// RCVPRT
		public string GetFile()
		{
			return Read("RCVPRT");
		}

		public void SetFile(string value)
		{
			fields["RCVPRT"] = value;
		}

		public void dg(string value)
		{
			SetFile(value);
		}

		// RCVPFC
		public string GetPort()
		{
			return Read("RCVPFC");
		}

		public void SetPort(string value)
		{
			fields["RCVPFC"] = value;
		}

		public void dl(string value)
		{
			SetPort(value);
		}

		// RCVPRN
		public string GetOwner()
		{
			return Read("RCVPRN");
		}

		public void SetOwner(string value)
		{
			fields["RCVPRN"] = value;
		}

		public void de(string value)
		{
			SetOwner(value);
		}

		// RCVSAD
		public string GetMode()
		{
			return Read("RCVSAD");
		}

		public void SetMode(string value)
		{
			fields["RCVSAD"] = value;
		}

		public void dh(string value)
		{
			SetMode(value);
		}

		// RCVLAD
		public string GetGroup()
		{
			return Read("RCVLAD");
		}

		public void SetGroup(string value)
		{
			fields["RCVLAD"] = value;
		}

		public void dN(string value)
		{
			SetGroup(value);
		}

		// CREDAT
		public string GetBody()
		{
			return Read("CREDAT");
		}

		public void SetBody(string value)
		{
			fields["CREDAT"] = value;
		}

		public void BV(string value)
		{
			SetBody(value);
		}

		// CRETIM
		public string GetLookupText()
		{
			return Read("CRETIM");
		}

		public void SetRegion(string value)
		{
			fields["CRETIM"] = value;
		}

		public void BZ(string value)
		{
			SetRegion(value);
		}

		// REFINT
		public string GetKey()
		{
			return Read("REFINT");
		}

		public void SetKey(string value)
		{
			fields["REFINT"] = value;
		}

		public void dK(string value)
		{
			SetKey(value);
		}

		// REFGRP
		public string GetWire()
		{
			return Read("REFGRP");
		}

		public void SetWire(string value)
		{
			fields["REFGRP"] = value;
		}

		public void da(string value)
		{
			SetWire(value);
		}

		// REFMES
		public string GetNote()
		{
			return Read("REFMES");
		}

		public void SetNote(string value)
		{
			fields["REFMES"] = value;
		}

		public void dW(string value)
		{
			SetNote(value);
		}

		// ARCKEY
		public string GetTitle()
		{
			return Read("ARCKEY");
		}

		public void SetTitle(string value)
		{
			fields["ARCKEY"] = value;
		}

		public void BR(string value)
		{
			SetTitle(value);
		}

		// SERIAL
		public string GetUnit()
		{
			return Read("SERIAL");
		}

		public void SetUnit(string value)
		{
			fields["SERIAL"] = value;
		}

		public void dp(string value)
		{
			SetUnit(value);
		}
	}
}
