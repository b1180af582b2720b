/*
 * Runs a configured operation and renders one ItemTemplate child per result item. On a data-bound
 * pass, CreateChildControls clears the list and calls CallOperation. CallOperation builds an input
 * item from Args and hands it, this control and Operation to a lazily created engine. Items passed
 * to FireItem become FeedItems and raise ItemCreated. Args is edited as comma-separated name=value
 * text through the nested converters.
 */
namespace shared30f
{
	[System.ComponentModel.Designer(typeof(IlH))]
	internal class FeedControl : System.Web.UI.WebControls.CompositeDataBoundControl, MelmeTro.RSBCallback
	{
		private System.Web.UI.ITemplate itemTemplate;

		private string operation;

		private bool readRequest;

		/// <summary>
		/// Created on first use by CallOperation and then reused; FireItem also calls it, so
		/// FireItem needs CallOperation to have run first.
		/// </summary>
		private zf engine;

		private FeedControl.Arg[] args;

		/// <summary>
		/// FeedItem children added by CreateItem; its count after CallOperation is the value
		/// CreateChildControls returns.
		/// </summary>
		private System.Collections.ArrayList items;

		private System.EventHandler<FeedItemEventArgs> itemCreated;

		/// <summary>
		/// Created in the constructor, so the EmptyTemplate accessors never touch a null field.
		/// </summary>
		private IIr.P emptyTemplate;

		[System.Web.UI.PersistenceModeAttribute(System.Web.UI.PersistenceMode.InnerProperty)]
		[System.ComponentModel.Browsable(false)]
		[System.Web.UI.TemplateContainer(typeof(FeedItem))]
		public System.Web.UI.ITemplate ItemTemplate
		{
			get
			{
				return itemTemplate;
			}
			set
			{
				itemTemplate = value;
			}
		}

		/// <summary>
		/// The getter uses as, so it returns null unless an ITemplate was stored.
		/// </summary>
		[System.Web.UI.PersistenceModeAttribute(System.Web.UI.PersistenceMode.InnerProperty)]
		[System.ComponentModel.Browsable(false)]
		[System.Web.UI.TemplateContainer(typeof(FeedItem))]
		public System.Web.UI.ITemplate EmptyTemplate
		{
			get
			{
				return emptyTemplate.X as System.Web.UI.ITemplate;
			}
			set
			{
				emptyTemplate.X = value;
			}
		}

		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Description("Optional operation (feed) to call.")]
		public string Operation
		{
			get
			{
				return operation;
			}
			set
			{
				operation = value;
			}
		}

		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Enables or disables reading the request. The form variables override the query string.")]
		[System.ComponentModel.DefaultValue(false)]
		public bool ReadRequest
		{
			get
			{
				return readRequest;
			}
			set
			{
				readRequest = value;
			}
		}

		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Inputs to pass to the operation/feed")]
		[System.ComponentModel.TypeConverterAttribute(typeof(FeedControl.ArgArrayConverter))]
		public FeedControl.Arg[] Args
		{
			get
			{
				return args;
			}
			set
			{
				args = value;
			}
		}

		public event System.EventHandler<FeedItemEventArgs> ItemCreated
		{
			// Synchronized accessors lock on the control instance while handlers are combined or
			// removed.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				itemCreated = (System.EventHandler<FeedItemEventArgs>)System.Delegate.Combine(itemCreated, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				itemCreated = (System.EventHandler<FeedItemEventArgs>)System.Delegate.Remove(itemCreated, value);
			}
		}

		/// <summary>
		/// Rebuilds the item list from scratch on every call. When b is false the same number of
		/// items is recreated from a, each with a null item; when b is true and an item template is
		/// set, the operation runs and its callbacks fill the list. The result is the item count, or
		/// -1 when b is true and no item template is set.
		/// </summary>
		protected override int CreateChildControls(System.Collections.IEnumerable a, bool b)
		{
			items.Clear();
			int result = -1;
			if (!b)
			{
				result = 0;
				foreach (System.Object obj in a)
				{
					result++;
					MelmeTro.FeedOps.Union.EL.M<System.Collections.ArrayList, object>(items, this.CreateItem(this.ItemTemplate, null, false), 'Ɲ', 436);
				}
			}
			else if (this.ItemTemplate != null)
			{
				this.CallOperation();
				result = items.Count;
			}
			// The empty template is used whenever there are zero items, also when they are
			// recreated on postback.
			if (result == 0 && this.EmptyTemplate != null)
			{
				this.CreateItem(this.EmptyTemplate, null, false);
			}
			return result;
		}

		protected void OnItemCreated(FeedItemEventArgs a)
		{
			// With no subscribers nothing is raised.
			if (itemCreated != null)
			{
				itemCreated(this, a);
			}
		}

		private void CallOperation()
		{
			if (engine == null)
			{
				engine = new zf();
			}
			if (ReadRequest)
			{
				// Requires HttpContext.Current, so ReadRequest only works while an HTTP request is
				// being handled.
				engine.Ly(System.Web.HttpContext.Current.Request);
			}
			MelmeTro.RSBItem rSBItem = engine.yF();
			FeedControl.Arg[] array = Args;
			// Each Arg's Name and Value become one attribute on the input item; the default empty
			// Args sets none.
			for (int i = 0; i < array.Length; i++)
			{
				FeedControl.Arg arg = array[i];
				rSBItem.SetAttr(arg.Name, arg.Value);
			}
			// The engine receives the input item, then this control (an RSBCallback), then the
			// operation name.
			engine.LE(rSBItem);
			engine.Lj(this);
			engine.LI(Operation);
		}

		private FeedItem CreateItem(System.Web.UI.ITemplate a, MelmeTro.RSBItem b, bool c)
		{
			// b is null for recreated and empty-template items, so those FeedItems carry no data.
			FeedItem feedItem = new FeedItem(b);
			a.InstantiateIn(feedItem);
			this.Controls.Add(feedItem);
			// c is true only when called from FireItem, so only data-carrying items raise
			// ItemCreated.
			if (c)
			{
				Am.X<System.Web.UI.Control>(feedItem, 24, 'G');
				this.OnItemCreated(new FeedItemEventArgs(feedItem));
			}
			items.Add(feedItem);
			return feedItem;
		}

		public void FireItem(MelmeTro.RSBItem a)
		{
			// The contents of a are copied with CopyFrom into a new item returned by engine.yF(),
			// and that copy becomes the FeedItem's data.
			MelmeTro.RSBItem rSBItem = engine.yF();
			rSBItem.CopyFrom(a);
			this.CreateItem(this.ItemTemplate, rSBItem, true);
		}

		public FeedControl()
		{
			// The Operation and ReadRequest defaults match their DefaultValue attributes. The
			// empty Args array keeps CallOperation's loop and the converter away from null.
			emptyTemplate = new IIr.P();
			operation = "";
			readRequest = false;
			args = new FeedControl.Arg[0];
			items = new System.Collections.ArrayList();
		}

		/// <summary>
		/// A single name/value input. The constructor maps null arguments to empty text, but the
		/// property setters store values unchanged.
		/// </summary>
		[System.Serializable]
		[System.ComponentModel.TypeConverterAttribute(typeof(FeedControl.ArgConverter))]
		public struct Arg
		{
			private string _name;

			private string _value;

			public string Name
			{
				get
				{
					return _name;
				}
				set
				{
					_name = value;
				}
			}

			public string Value
			{
				get
				{
					return _value;
				}
				set
				{
					_value = value;
				}
			}

			public Arg(string a, string b)
			{
				_name = WI.W<string>((a ?? ""), 424, 'Ɠ');
				// Only the value is trimmed: new Arg("id", " 5 ") stores Value "5".
				_value = (b ?? "").Trim();
			}
		}

		public sealed class ArgArrayConverter : System.ComponentModel.TypeConverter
		{
			public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext a, System.Type b) => b == typeof(string);

			public override System.Object ConvertTo(System.ComponentModel.ITypeDescriptorContext a, System.Globalization.CultureInfo b, System.Object c, System.Type d)
			{
				// An array holding (id,5) and (lang,en) becomes "id=5,lang=en"; a null or empty
				// array becomes empty text.
				if (d == typeof(string))
				{
					FeedControl.Arg[] array = c as FeedControl.Arg[];
					if (array == null || array.Length == 0)
					{
						return string.Empty;
					}
					System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
					foreach (FeedControl.Arg arg in array)
					{
						if (stringBuilder.Length > 0)
						{
							stringBuilder.Append(',');
						}
						stringBuilder.Append(arg.Name).Append('=').Append(arg.Value);
					}
					return stringBuilder.ToString();
				}
				// Conversion to Arg[] returns the same array instance; any other target type
				// throws.
				if (d == typeof(FeedControl.Arg[]))
				{
					return c;
				}
				throw GetConvertToException(c, d);
			}

			public override System.Object ConvertFrom(System.ComponentModel.ITypeDescriptorContext a, System.Globalization.CultureInfo b, System.Object c)
			{
				string text = c as string;
				if (text == null)
				{
					throw GetConvertFromException(c);
				}
				if (text.Length == 0)
				{
					return new FeedControl.Arg[0];
				}
				// Text is split on every comma, so a value containing a comma cannot round-trip.
				string[] pairs = text.Split(new char[]
				{
					','
				});
				FeedControl.Arg[] array = new FeedControl.Arg[pairs.Length];
				for (int i = 0; i < pairs.Length; i++)
				{
					string[] parts = pairs[i].Split(new char[]
					{
						'='
					});
					// Only the first two parts are kept: "k=a=b" gives value "a", while "flag"
					// gives value "". Both go through the Arg constructor, which trims the value.
					if (parts.Length > 1)
					{
						array[i] = new FeedControl.Arg(parts[0], parts[1]);
					}
					else
					{
						array[i] = new FeedControl.Arg(parts[0], "");
					}
				}
				return array;
			}
		}

		public sealed class ArgConverter : System.ComponentModel.TypeConverter
		{
			/// <summary>
			/// Supporting InstanceDescriptor lets designer serialization emit each Arg as a call to
			/// its two-string constructor.
			/// </summary>
			public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext a, System.Type b)
			{
				bool result;
				if (b == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor))
				{
					result = true;
				}
				else
				{
					result = base.CanConvertTo(a, b);
				}
				return result;
			}

			public override System.Object ConvertTo(System.ComponentModel.ITypeDescriptorContext a, System.Globalization.CultureInfo b, System.Object c, System.Type d)
			{
				// Anything that is not an Arg, or a missing constructor, falls back to the base
				// converter.
				if (d == typeof(System.ComponentModel.Design.Serialization.InstanceDescriptor) && c is FeedControl.Arg)
				{
					FeedControl.Arg arg = (FeedControl.Arg)c;
					System.Type type = typeof(FeedControl.Arg);
					System.Type[] types = new System.Type[2];
					types[0] = typeof(string);
					types[1] = typeof(string);
					System.Reflection.ConstructorInfo constructor = type.GetConstructor(types);
					if (constructor != null)
					{
						object[] values = new System.Object[2];
						values[0] = arg.Name;
						values[1] = arg.Value;
						return new System.ComponentModel.Design.Serialization.InstanceDescriptor(constructor, values);
					}
				}
				return base.ConvertTo(a, b, c, d);
			}
		}
	}
}
