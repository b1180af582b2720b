/*
 * Base for connectors that forwards log messages and transfer and message events to an optional
 * attached sink. AttachSink stores the sink in a private settings holder. Each Notify method then
 * calls one matching sink method with its own arguments, and does nothing while no sink is
 * attached. LogError2 also writes to the context's log service whenever a context is set.
 */
using MelmeTro;

namespace AS2Connector34y {
	public abstract class ConnectorBase{
		protected internal RSBContext Context;
		internal string Name;
		internal string Tag;
		internal SelfFeedSettings Channel;
		internal LocalSettingsFeed Endpoint;
		internal InSituTestParser Session2;
		internal void AttachSink(ConnectorBase2 a){
			sinkHolder.Settings = a;
		}
		/// <summary>
		/// The two targets are checked independently, so a missing sink does not stop the context
		/// from logging. The result of GetService is cast to RSBLogService, so a registered service
		/// of another type throws InvalidCastException.
		/// </summary>
		protected internal void LogError2(string a){
			bool d;
			d = sinkHolder.Settings==null;
			if(!d){sinkHolder.Settings.AppendLog(a);}
			d = Context==null;
			if(!d){((RSBLogService)Context.GetService("log.service")).LogError(a);}
		}
		protected internal void NotifyTransferPending(ProtocolClient a,string d){
			bool h;
			h = sinkHolder.Settings==null;
			if(!h){sinkHolder.Settings.ProcessPayloadParts(a,d);}
		}
		protected internal void NotifyTransferDone(ProtocolClient a,string d){
			bool h;
			h = sinkHolder.Settings==null;
			if(!h){sinkHolder.Settings.ProcessReport(a,d);}
		}
		protected internal void NotifyTransferFailed(ProtocolClient a,string d){
			bool h;
			h = sinkHolder.Settings==null;
			if(!h){sinkHolder.Settings.ProcessUploadPlan(a,d);}
		}
		protected internal void NotifyPartnerEvent(ProtocolClient a,As2PartnerConfig d,string h){
			bool i;
			i = sinkHolder.Settings==null;
			if(!i){sinkHolder.Settings.ProcessReceivePlan(a,d,h);}
		}
		protected internal void NotifyMessageStarted(MailboxClient a,string d){
			bool h;
			h = sinkHolder.Settings==null;
			if(!h){sinkHolder.Settings.ApplyLogOptions(a,d);}
		}
		protected internal void NotifyMessageDone(MailboxClient a,string d){
			bool h;
			h = sinkHolder.Settings==null;
			if(!h){sinkHolder.Settings.ProcessAfterParseReport(a,d);}
		}
		protected internal void NotifyMessageFailed(MailboxClient a,string d,string h){
			bool i;
			i = sinkHolder.Settings==null;
			if(!i){sinkHolder.Settings.ProcessSendResult(a,d,h);}
		}
		/// <summary>
		/// Starts at -1, and nothing in this class changes it.
		/// </summary>
		protected internal int StatusCode = -1;
		private GetTaskCommand.SettingsHolder sinkHolder = new GetTaskCommand.SettingsHolder();
		protected ConnectorBase(){
		}
	}
}
