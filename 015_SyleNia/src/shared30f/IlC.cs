/*
 * Resolves operations, formatters and functions by name through the object returned by agent.xC().
 * Each public loader maps to a kind code and calls LoadComponent. LoadComponent passes a series of
 * candidate names to xI and hands each result to CreateComponent. CreateComponent instantiates the
 * result and keeps it only if its runtime base matches the requested kind. The first match wins,
 * and the public methods throw RSBException when every candidate fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using MelmeTro;
using MelmeTro.FileOps;

namespace shared30f
{
	#region Class IlC

	internal sealed class IlC
	{
        #region Structs

        /// <summary>
        /// Auto layout lets the runtime order these fields, so the struct has no fixed memory
        /// layout for marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
		internal struct R
		{
            internal System.String o;
            internal System.Collections.Generic.IList<zl> n;
        }

		#endregion

		#region Attributes and Constants

		/// <summary>
		/// Kind codes checked by GetComponentType: 1 for RSBOperation, 2 for RSBFormatter, 3 for
		/// RSBItemFormatter and 4 for GalveMexFormatter.
		/// </summary>
		public const int Q=1, o=2, g=3, v=4;
		public const string bpm="MelmeTro.Formatters.";
		public const string k="MelmeTro.FeedFormatters.";
		public const string O="MelmeTro.ItemFormatters.";

		private MelmeTro.FileOps.Copy.I settings;

		#endregion

		#region Methods, Constructors and Destructor

		// constructor
        public IlC()
        {
        }

		//
		//	constructor
		//
        public IlC(System.String name, System.Boolean flag, Ku owner)
        {
            // The flag argument is not used; only the name and the owner are kept in settings.
            settings.X = name;
            settings.k = owner as Ku;
        }

		/// <summary>
		/// Loads kind 1 and casts the result to RSBOperation. w, V and E follow the same pattern
		/// for kinds 2, 3 and 4, so a returned object always has the requested base.
		/// </summary>
		public MelmeTro.RSBOperation C(String name, Am agent)
		{
			object component = LoadComponent(name, IlC.Q, agent);
			if(component==null)
			{
				throw new MelmeTro.RSBException("rsb:load_operation", "The operation '" + name + "' could not be found.");
			}
			return (RSBOperation)component;
		}

		public MelmeTro.RSBFormatter w(String name, Am agent)
		{
			object component = LoadComponent(name, IlC.o, agent);
			if(component==null)
			{
				throw new MelmeTro.RSBException("rsb:load_formatter", "The formatter '" + name + "' could not be found.");
			}
			return (RSBFormatter)component;
		}

		public MelmeTro.RSBItemFormatter V(String name, Am agent)
		{
			object component = LoadComponent(name, IlC.g, agent);
			if(component==null)
			{
				throw new MelmeTro.RSBException("rsb:load_formatter", "The formatter '" + name + "' could not be found.");
			}
			return (RSBItemFormatter)component;
		}

		public MelmeTro.GalveMexFormatter E(String name, Am agent)
		{
			object component = LoadComponent(name, IlC.v, agent);
			if(component==null)
			{
				throw new MelmeTro.RSBException("rsb:load_formatter", "The formatter '" + name + "' could not be found.");
			}
			return (GalveMexFormatter)component;
		}

		public MethodInfo X(String ns, String name, String[] pars, Am agent)
		{
			// Fails early when the lookup gives no entry or an entry whose c is null. It then
			// requires l(name, pars) to yield a MethodInfo.
			object typeInfo = agent.xC().xI(ns, 1);
			if(typeInfo==null || ((Ko)typeInfo).c==null)
			{
				throw new MelmeTro.RSBException("rsb:load_function", "The function type '" + ns + "' could not be found.");
			}

			object mi = ((Ko)typeInfo).l(name, pars);
			if(mi is MethodInfo==false)
			{
				throw new MelmeTro.RSBException("rsb:load_function", "The function '" + name + "' could not be found.");
			}

			return (MethodInfo) mi;
		}

		//
		//	load_component()
		//
		private object LoadComponentOfType(String value, Int32 type, Am agent) 
		{
			// Builds exactly one candidate name per kind and returns null for any kind outside
			// 1–4.
			object component = null;
			object registry = agent.xC();
			if(type==1)
			{
                object fileGroupName = WG.H(value);
				if(fileGroupName==null)
					fileGroupName = value;

				object typeInfo = ((Kd)registry).xI(Bl.G<string, string>("MelmeTro.", (String)fileGroupName, 'ő', 'Ķ'), type);
				component = CreateComponent((Ko)typeInfo, type);
			}
			else if(type==2)
			{
				component = CreateComponent(((Kd)registry).xI("MelmeTro.Formatters." + dr.e<string>(value, 822, '\u0301'), type), type);
			}
			else if(type==3)
			{
				component = CreateComponent(((Kd)registry).xI("MelmeTro.ItemFormatters." + dr.e<string>(value, 848, '\u0327'), type), type);
			}
			else if(type==4)
			{
				component = CreateComponent(((Kd)registry).xI("MelmeTro.FeedFormatters." + value.ToLowerInvariant(), type), type);

			}

			return component;
		}

		//
		//	load_component()
		//
		private object LoadComponent(String value, Int32 type, Am agent) 
		{
			// Candidates are tried in order. For example, kind 4 with value "Atom" and WG.H
			// returning null tries "Atom", a transformed "MelmeTro." name, "Atom" again and three
			// "MelmeTro.Formatters." names. It then tries "MelmeTro.FeedFormatters.Atom" and
			// "MelmeTro.FeedFormatters.atom".
			object typeInfo = null;
			object registry = agent.xC();
			object fileGroupName;	
			fileGroupName = WG.H(value);
			if(fileGroupName==null)
				fileGroupName = value;

			typeInfo = ((Kd)registry).xI((string)fileGroupName, type);
			object component = CreateComponent((Ko)typeInfo, type);

			if(component==null)
			{
				typeInfo = ((Kd)registry).xI(Bl.G<string, string>("MelmeTro.", (String)fileGroupName, '\u009E', 'ù'), type);
				component = CreateComponent((Ko)typeInfo, type);
			}
			
			if(component==null)
			{
				typeInfo = ((Kd)registry).xI((string)fileGroupName, type);
				component = CreateComponent((Ko)typeInfo, type);
			}

			// Only formatter kinds reach these prefixed fallbacks. An object found under
			// "MelmeTro.Formatters." is still rejected unless its base matches the requested kind.
			if(component==null && (type==2 || type==3 || type==4))
			{
				component = CreateComponent(((Kd)registry).xI("MelmeTro.Formatters." + (string)fileGroupName, type), type);
				if(component==null)
				{
					component = CreateComponent(((Kd)registry).xI("MelmeTro.Formatters." + dr.e<string>((string)fileGroupName, 822, '\u0301'), type), type);
				}
				if(component==null)
				{
					component = CreateComponent(((Kd)registry).xI("MelmeTro.Formatters." + dr.e<string>(value, 146, '\u00E5'), type), type);
				}

				if(component==null && type==3)
				{
					component = CreateComponent(((Kd)registry).xI("MelmeTro.ItemFormatters." + (String)fileGroupName, type), type);
					if(component==null)
					{
							component = CreateComponent(((Kd)registry).xI("MelmeTro.ItemFormatters." + dr.e<string>((String)fileGroupName, 1013, '\u0382'), type), type);
					}

					if(component==null)
					{
						component = CreateComponent(((Kd)registry).xI("MelmeTro.ItemFormatters." + dr.e<string>(value, 915, '\u03E4'), type), type);
					}
				}
				if(component==null && type==4)
				{
					component = CreateComponent(((Kd)registry).xI("MelmeTro.FeedFormatters." + ((string)fileGroupName), type), type);
					if(component==null)
					{
						component = CreateComponent(((Kd)registry).xI("MelmeTro.FeedFormatters." + ((String)fileGroupName).ToLowerInvariant(), type), type);
					}
					if(component==null)
					{
						component = CreateComponent(((Kd)registry).xI("MelmeTro.FeedFormatters." + value.ToLowerInvariant(), type), type);
					}

				}
			}
			
			return component;
		}

		//
		//	type()
		//
		private object CreateComponent(Ko typeInfo, int type)
		{
			// Creates an instance from c when present, otherwise wraps L and D in a Bm when both
			// are set. A kind mismatch returns null, so the caller moves on to its next candidate.
			if(typeInfo==null)
				return null;

			object o;
			object imp=null;
			if(typeInfo.c!=null)
			{
				imp = fP.s<System.Type>(typeInfo.c, '\u021E', 529);
			}
			else if(typeInfo.L!=null && typeInfo.D!=null)
			{
				imp = new Bm(typeInfo.L, typeInfo.D);
			}

			if(imp!=null && GetComponentType(imp)==type)
			{
				o = imp;
			}
			else
			{
				o = null;
			}
			return o;
		}

		//
		//	type()
		//
		private int GetComponentType(object x)
		{
			// The checks run in this order, so an object deriving from several of these bases gets
			// the code of the first test it passes; anything else gets -1.
			int type;

			if(x is RSBOperation)
			{
				type = IlC.Q;
			}
			else if(x is RSBFormatter)
			{
				type = IlC.o;
			}
			else if(x is GalveMexFormatter)
			{
				type = IlC.v;
			}
			else if(x is RSBItemFormatter)
			{
				type = IlC.g;
			}
			else 
			{
				type = -1;
			}

			return type;
		}

		#endregion
	}

	#endregion
}
