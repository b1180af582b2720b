/*
 * Lists configured ports with their settings, shaped by the OData attributes on the request. Exec
 * first gathers candidate port ids: either the portid input, or every id of a port type taken from
 * the porttype input or an 'eq' filter. It loads each port, sorts with PortOrderComparer, trims to
 * odata:top, and pushes one item per port holding either the selected settings or all of them. The
 * port id filter, port type, select list and comparer mode are locals set up before the loops that
 * read them.
 */
namespace MelmeTro.PortOps
{
    using MelmeTro;
    using MelmeTro.OpenpgpportOps;
    using QuadeRix;
    using System;
    using System.Collections;

    public class GetPorts : RSBOperation
    {
        public string Info()
        {
            string result = 
                "<rsb:info title=\'GetPort\' desc=\'Gets the configuration information for port.\'>" + 
                "  <input name=\'portid\' desc=\'The id for port.\'/>" + 
                "  <input name=\'porttype\' desc=\'The type of port.\'/>" + 
                "  <output name=\'*\' desc=\'All properties in port.cfg.\' />" + 
                "</rsb:info>";
            return result;
        }
        
        public void Exec(RSBContext c)
        {
            string dataDir = DbHelper.ReadDataPath(c);
            object portIDs = null;
            string filterPortId = null;
            // A portid input bypasses odata:filter and porttype; the id list is built from that
            // single value.
            if (FileUtils.IsNullOrEmpty(c.GetInput("portid")) == false)
            {
                portIDs = new TypedList<string>();
                SessionHandler.CollectState<ArrayList, object>((TypedList<string>)portIDs, c.GetInput("portid"), 596, 561);
            }
            else
            {
                // As GetFiles reads its filter: an 'eq' on PortType stands for the porttype input, one
                // on PortId keeps only that port.
                string porttype = c.GetInput("porttype");
                string filter = c.GetMetaItem().GetAttr("odata:filter");
                if (FileUtils.IsNullOrEmpty(filter) == false)
                {
                    ODataQueryBuilder query = ODataQueryBuilder.Parse(null, "ports", null, filter, null, null, null, null);
                    TypedList<BinaryCondition2> filterCols = new TypedList<BinaryCondition2>();
                    // Leaf conditions are matched to query.FilterValues by position, so entry z of
                    // each list must come from the same comparison.
                    As2Connector.CollectLeafConditions(query.Query.where, filterCols);
                    for (int z = 0; z < filterCols.CountItems(); z++)
                    {
                        BinaryCondition2 col = (BinaryCondition2)filterCols.PeekAt(z);
                        if (col.operatorText == "=" && TextCodec.EqualsIgnoreCase(col.leftToken.Text, "PortId"))
                        {
                            // A later PortId condition overrides an earlier one; it is applied
                            // while ports are loaded, not when ids are listed.
                            filterPortId = query.FilterValues.PeekAt(z).Text;
                        }
                        else if (col.operatorText == "=" && TextCodec.EqualsIgnoreCase(col.leftToken.Text, "PortType"))
                        {
                            porttype = query.FilterValues.PeekAt(z).Text;
                        }
                        else
                        {
                            // Any other column or operator rejects the whole request.
                            throw new RSBException("GetPorts", "Only PortId and PortType can be filtered, with the 'eq' operator: " + filter);
                        }
                    }
                }
                // porttype may still be null here when neither the input nor the filter set it.
                portIDs = Port2.LoadPortIds(dataDir, porttype);
            }
            string select = c.GetMetaItem().GetAttr("odata:select");
            string[] selectProprty = null;
            TypedList<string> odatakeys = null;
            // Select entries are split on commas, empty entries are dropped, and each remaining
            // one passes through EncodeValue before being stored as an output key.
            if (FileUtils.IsNullOrEmpty(select) == false)
            {
                selectProprty = FileUtils.SplitByString(select, true, ",");
            }
            if (selectProprty != null)
            {
                odatakeys = new TypedList<string>();
                for (int i = 0; i < selectProprty.Length; i = (i + 1))
                {
                    if (FileUtils.IsNullOrEmpty(selectProprty[i]) == false)
                    {
                        SessionHandler.CollectState<ArrayList, object>(odatakeys, TransferEventsBase.EncodeValue<string>(selectProprty[i], 'ú', 225), 979, 950);
                    }
                }
            }
            TypedList<Port2> ports = new TypedList<Port2>();
            // The enumerator is released in the finally block when it is disposable, as a foreach
            // would do.
            IEnumerator portEnum = (IEnumerator)MySqlKeys.GetItemEnumerator<ArrayList>(portIDs as TypedList<string>, 802, 882);
            try
            {
                while (portEnum.MoveNext())
                {
                    string portid = (string)portEnum.Current;
                    // Ids are compared with the filter case-insensitively.
                    if (filterPortId != null && !TextCodec.EqualsIgnoreCase(portid, filterPortId)) continue;
                    PortBase2 port = Port2.GetPort(dataDir, portid);
                    SessionHandler.CollectState<ArrayList, object>(ports, port as Port2, 386, 487);
                }
            }
            finally
            {
                IDisposable disposable = portEnum as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            string odataorderby = c.GetMetaItem().GetAttr("odata:orderby");
            if (FileUtils.IsNullOrEmpty(odataorderby) == false)
            {
                int odataorderbytype = 0;
                // Only "PortType" in any case sorts by type; any other non-empty value, such as
                // "PortId desc", sorts by port id.
                if (TextCodec.EqualsIgnoreCase(odataorderby, "PortType"))
                {
                    odataorderbytype = 2;
                }
                IComparer myComparer = new GetPorts.PortOrderComparer(odataorderbytype);
                ProxySettings2.SortWithComparer<IComparer, ArrayList>(ports, myComparer as GetPorts.PortOrderComparer, 438, 453);
            }
            // A missing or unparsable top gives -1 and leaves the list whole; top 0 empties it,
            // and with 5 ports top 2 removes 3 entries from index 2, keeping the first two.
            int top = FileUtils.ParseIntOrDefault(c.GetMetaItem().GetAttr("odata:top"), -1);
            if (top > -1 && top < ports.Count)
            {
                ports.RemoveRange(top, ports.Count - top);
            }
            portEnum = (IEnumerator)MySqlKeys.GetItemEnumerator<ArrayList>(ports, 515, 595);
            try
            {
                while (portEnum.MoveNext())
                {
                    Port2 port = (Port2)portEnum.Current;
                    // With a select list only those names are output; otherwise every name from
                    // the port's settings cursor.
                    if (odatakeys != null)
                    {
                        IEnumerator keyEnum = (IEnumerator)MySqlKeys.GetItemEnumerator<ArrayList>(odatakeys, 428, 508);
                        try
                        {
                            while (keyEnum.MoveNext())
                            {
                                string name = (string)keyEnum.Current;
                                c.SetOutput(name, port.GetValue(name));
                            }
                        }
                        finally
                        {
                            IDisposable keyDisposable = keyEnum as IDisposable;
                            if (keyDisposable != null)
                            {
                                keyDisposable.Dispose();
                            }
                        }
                    }
                    else
                    {
                        ListCursor cursor = port.GetSettingsCursor();
                        while (cursor.HasNext())
                        {
                            string name = (string)cursor.Next();
                            c.SetOutput(name, port.GetValue(name));
                        }
                    }
                    // portid is set after the settings, so it replaces any setting output under
                    // the same name.
                    c.SetOutput("portid", port.GetPortId());
                    c.PushItem();
                }
            }
            finally
            {
                IDisposable disposable = portEnum as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Orders Port2 instances by port type or port id depending on the mode held in
        /// state.Count; nulls sort after every non-null port.
        /// </summary>
        private sealed class PortOrderComparer : IComparer
        {
            public const int SortByPortId = 0;
            public const int SortByPortType = 2;
            private MacData.MacState state;

            /// <summary>
            /// Only equality with SortByPortType is tested, so any mode other than 2 orders by port
            /// id.
            /// </summary>
            public PortOrderComparer(int mode)
            {
                this.state = new MacData.MacState();
                this.state.Count = mode;
            }

            public int Compare(object x, object y)
            {
                int result;
                if ((x == null) && (y == null))
                {
                    result = 0;
                }
                else if (x == null)
                {
                    // A null x returns 1 so it follows y; a null y returns -1 for the same reason.
                    result = 1;
                }
                else if (y == null)
                {
                    result = -1;
                }
                else if (this.state.Count == SortByPortType)
                {
                    result = MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(((Port2)x).GetPortType(), ((Port2)y).GetPortType(), 876, '̐');
                }
                else
                {
                    result = MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(((Port2)x).GetPortId(), ((Port2)y).GetPortId(), 809, '͕');
                }
                return result;
            }
        }
    }
}
