/*
 * Lists the stored ports and pushes one output item per port, with PortId and PortType. An OData
 * select attribute on the meta item limits which of the two columns are set; without one, both are
 * set.
 */
using System.Collections;
using System.Collections.Generic;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.PortOps
{
	public class ListPorts : RSBOperation
	{
		public string Info()
		{
			return "<rsb:info title='ListPorts' desc='List ports.'>" + "  <output name='PortId' desc='The id for port.'/>" + "  <output name='PortType' desc='The type for port.'/>" + "</rsb:info>";
		}

		public void Exec(RSBContext context)
		{
			string select = (string)(context.GetMetaItem().GetAttr("odata:select"));
			string[] selectarr = null;
			bool getPortId;
			bool getProtocol;
			if (!(string.IsNullOrEmpty(select)))
			{
				// When a select list is given, only the columns it names are enabled. Names match
				// regardless of case, and empty or unknown names are skipped.
				getPortId = getProtocol = false;
				selectarr = FileUtils.SplitByString(select, true, ",");
				foreach (var s in (string[])(selectarr))
				{
					if (!(string.IsNullOrEmpty(s)))
					{
						if (TextCodec.EqualsIgnoreCase(s, "PortId"))
						{
							getPortId = true;
						}
						else if (TextCodec.EqualsIgnoreCase(s, "PortType"))
						{
							getProtocol = true;
						}
					}
				}
			}
			else
			{
				getPortId = getProtocol = true;
			}
			object ports = Port2.ListPorts(DbHelper.ReadDataPath(context), null);
			foreach (Port2 row in (ArrayList) (ports as TypedList<Port2>))
			{
				// Rows that are not Port2 instances are skipped and push no item.
				if (!((object)row as Port2 == null))
				{
					if (getPortId)
					{
						context.SetOutput("PortId", (row as Port2).GetPortId());
					}
					if (getProtocol)
					{
						context.SetOutput("PortType", (row as Port2).GetPortType());
					}
					context.PushItem();
				}
			}


		}
	}
}
