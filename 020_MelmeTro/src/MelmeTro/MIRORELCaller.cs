/*
 * Wraps one context call. Attributes set before Call go into a request item, the context sends
 * results back through FireItem, and FireItem copies them into a response item that GetAttr reads.
 * HasValue reports whether any result has arrived.
 */
using System;
using System.Collections;
using System.Runtime;

namespace MelmeTro {
	namespace core {
		public class MIRORELCaller : RSBCallback {
			private     MelmeTro.RSBItem local_item;
			private     MelmeTro.RSBItem server_item;
			private     bool has_value;
			private     MelmeTro.RSBContext ctx;

			public MIRORELCaller(RSBContext ctx) {
this.ctx = ctx;
local_item = ctx.CreateItem();
server_item = ctx.CreateItem();
}

			public Boolean HasValue() {
				return has_value;	}

			public void SetAttr(String name, String value) {
				local_item.SetAttr(name, value);	}

			public String GetAttr(String name) {
				return server_item.GetAttr(name);	}

			public void Call(String op) {
				MelmeTro.RSBItem header_item = ctx.CreateItem();
				MelmeTro.RSBItem fault_item = ctx.CreateItem();
				// A new header item and a new fault item are made on each call, and this class
				// keeps neither.
				ctx.Call(op, local_item, this, header_item, fault_item);	}


//Callback method
			public void FireItem(RSBItem item) {
				if(server_item != null) {
					server_item.CopyFrom(item);
					// Once set, has_value stays true, because nothing here resets it.
					has_value = true;	}	}


			internal static object Ⴐ(ArrayList b,int c,int d,int e) {
				return b[c];
			}
		}
	}
}
