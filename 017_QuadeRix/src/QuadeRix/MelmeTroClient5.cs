using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Runtime;
using MelmeTro;
namespace QuadeRix{
	#region MelmeTroClient5
	
	/// <summary>
	/// Wraps one handle and passes its settings and calls through. Setters wrap a
	/// ConnectionException in an MelmeTroException, while getters have no catch, so a handle failure
	/// in a getter reaches the caller unwrapped.
	/// </summary>
	internal class MelmeTroClient5 : BusClientBase, IValueWriter2, IClientSession,IDisposable
{
      /// <summary>
      /// The Auth* values are the indexes GetAuthType and SetAuthType translate. Keep them in step
      /// with the switch and the if-chain below.
      /// </summary>
      public const int AuthBasic = 0;
      public const int AuthDigest = 1;
      public const int AuthProprietary = 2;
      public const int AuthNone = 3;
      public const int AuthNtlm = 4;
      public const int AuthNegotiate = 5;
      public const int AuthOAuth = 6;
      /// <summary>
      /// The Depth* values match the indexes GetDepth and SetDepth translate, 0 through 3.
      /// </summary>
      public const int DepthUnspecified = 0;
      public const int DepthResourceOnly = 1;
      public const int DepthImmediateChildren = 2;
      public const int DepthInfinity = 3;
      /// <summary>
      /// The Calendar* values match the indexes GetEventType and SetEventType translate, 0 through
      /// 3.
      /// </summary>
      public const int CalendarEvent = 0;
      public const int CalendarTodo = 1;
      public const int CalendarJournal = 2;
      public const int CalendarFreeBusy = 3;
      /// <summary>
      /// The Redirect* values match the indexes GetRedirectPolicy and SetRedirectPolicy translate,
      /// 0 through 2.
      /// </summary>
      public const int RedirectNever = 0;
      public const int RedirectAlways = 1;
      public const int RedirectSameScheme = 2;
      /// <summary>
      /// The listener that receives the forwarded events. It may be null, and every Notify/On
      /// method checks for that before calling it.
      /// </summary>
      private IMarkerWriter eventSink;
      private LdapEventHandlerBase.HandleState state;
      /// <summary>
      /// Creates a client with no listener. Events raised before SetEventSink is called are
      /// dropped.
      /// </summary>
      public MelmeTroClient5() : this(null as IMarkerWriter)
          {}
      /// <summary>
      /// The listener is stored before the handle is built, so any callback made during setup
      /// already sees it.
      /// </summary>
      public MelmeTroClient5(IMarkerWriter sink) : base()
          {
         // Clears the handle first, so Dispose sees null if building the handle throws.
         state.handle = null;
         eventSink = null;
         eventSink = sink;
         try
         {
            // The handle receives this object twice, once for each of its two roles. Callbacks
            // from it therefore come back through the Notify/On methods below.
            state.handle = new StreamAdapter(this, this);
            // Puts every writable setting into a known starting state: empty strings, zero
            // indexes, and 60 for the request timeout set through SetTimeoutValue.
            state.handle.SetAttendees("");
            state.handle.SetRequestAuthorization("");
            state.handle.SetRequestAuthScheme(0);
            state.handle.SetCategories("");
            state.handle.PutResource("");
            state.handle.SetCompleted("");
            state.handle.SetCreated("");
            state.handle.SetDepth(0);
            state.handle.SetDescription("");
            state.handle.SetDisplayName("");
            state.handle.SetDueDate("");
            state.handle.MakeCollection("");
            state.handle.SetEndDate("");
            state.handle.SetEventType(0);
            state.handle.SetRedirectPolicy(0);
            state.handle.SetLastModified("");
            state.handle.SetLocation("");
            state.handle.SetOrganizer("");
            state.handle.SetOwnerText("");
            state.handle.I(0);
            state.handle.k(0);
            state.handle.SetStartDate("");
            state.handle.SetStatus("");
            state.handle.SetSummary("");
            // 60 is the starting value; GetRequestTimeout reads it back through GetTimeoutValue.
            state.handle.SetTimeoutSetting(60);
            state.handle.PatchProperties("");
            state.handle.Lock("");
            state.handle.SetUid("");
            state.handle.SetSourcePath("");
         }
         catch (ConnectionException)
         {
         }
          }
      
      /// <summary>
      /// Can be called more than once. The handle is set to null after the first call, so later
      /// calls do nothing. Any other method used after Dispose will fail on the null handle.
      /// </summary>
      public void Dispose()
          {
         if((state.handle != null)){
            state.handle.Dispose();
            state.handle = null;
         }
          }
      
      /// <summary>
      /// Replaces the listener. Passing null turns event forwarding off.
      /// </summary>
      public void SetEventSink(IMarkerWriter sink)
          { eventSink = sink; }
      
      /// <summary>
      /// Removes the entry at the given position from the list that P returns, which is the list
      /// the alarm methods work on.
      /// </summary>
      public void SetOption(int index)
          { BusException.RemoveItemAt<ArrayList> (state.handle.GetAlarms(), index, '͗', '̑'); }
      
      /// <summary>
      /// Empties the list that P returns.
      /// </summary>
      public void Reset()
          { ListClearer.ClearList<ArrayList> (state.handle.GetAlarms(), 'Ő', 'ă'); }
      
      /// <summary>
      /// Appends a new alarm with default values. Its index is GetAlarmCount() - 1 after the call.
      /// </summary>
      public void AddAlarm()
          { SessionHandler.CollectState<ArrayList,object> (state.handle.GetAlarms(), new CalendarAlarm(), 352, 261); }
      
      public void AddAlarm(string text, int code)
          { SessionHandler.CollectState<ArrayList,object> (state.handle.GetAlarms(), new CalendarAlarm(text, code), 817, 852); }
      
      /// <summary>
      /// The Alarm getters and setters take indexes that must lie between 0 and this count - 1.
      /// </summary>
      public int GetAlarmCount()
          {
         int count = Pop3Connection.CountItems<ArrayList> (state.handle.GetAlarms(), 105, '%');
         return count;
          }
      
      public int GetAlarmAction(int index)
          {
         // The entry is cast to CalendarAlarm. An entry of another type in the list makes this
         // throw InvalidCastException.
         int value = ((CalendarAlarm)ListItemGetter.x<ArrayList>(state.handle.GetAlarms(), index, 'ˀ', 753)).GetAction();
         return value;
          }
      
      /// <summary>
      /// The index is not checked here. Bounds handling is left to ListItemGetter.x, and only a
      /// ConnectionException from it is wrapped.
      /// </summary>
      public void SetAlarmAction(int index, int value)
          {
         try
         {
            ((CalendarAlarm)ListItemGetter.x<ArrayList>(state.handle.GetAlarms(), index, 'o', 94)).SetAction(value);
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetAlarmAttachment(int index)
          {
         ICloneable value = ((CalendarAlarm)ListItemGetter.x<ArrayList>(state.handle.GetAlarms(), index, 'Û', 234)).GetAttachment();
         // The "as string" conversion yields null when the stored value is null or is not a
         // string, rather than throwing.
         return (value as string);
          }
      
      public void SetAlarmAttachment(int index, string value)
          {
         try
         {
            ((CalendarAlarm)ListItemGetter.x<ArrayList>(state.handle.GetAlarms(), index, '\u0096', 167)).SetAttachment(value);
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetAlarmFormatType(int index)
          {
         object value = ((CalendarAlarm)ListItemGetter.x<ArrayList>(state.handle.GetAlarms(), index, '=', 12)).GetFormatType();
         return (value as string);
          }
      
      public void SetAlarmFormatType(int index, string value)
          {
         try
         {
            ((CalendarAlarm)ListItemGetter.x<ArrayList>(state.handle.GetAlarms(), index, 'ǲ', 451)).SetFormatType(value);
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetAlarmDuration(int index)
          {
         IComparable value = ((CalendarAlarm)ListItemGetter.x<ArrayList>(state.handle.GetAlarms(), index, 'ƍ', 444)).GetDuration();
         return (value as string);
          }
      
      public void SetAlarmDuration(int index, string value)
          {
         try
         {
            ((CalendarAlarm)ListItemGetter.x<ArrayList>(state.handle.GetAlarms(), index, 'Ɯ', 429)).SetDuration(value);
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetAlarmDescription(int index)
          {
         IEnumerable<char> value = ((CalendarAlarm)ListItemGetter.x<ArrayList>(state.handle.GetAlarms(), index, '\u0382', 947)).GetDescription();
         return (value as string);
          }
      
      public void SetAlarmDescription(int index, string value)
          {
         try
         {
            ((CalendarAlarm)ListItemGetter.x<ArrayList>(state.handle.GetAlarms(), index, 'Ί', 955)).SetDescription(value);
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetAlarmAttendee(int index)
          {
         IEnumerable<char> value = ((CalendarAlarm)ListItemGetter.x<ArrayList>(state.handle.GetAlarms(), index, 'ˮ', 735)).GetAttendee();
         return (value as string);
          }
      
      public void SetAlarmAttendee(int index, string value)
          {
         try
         {
            ((CalendarAlarm)ListItemGetter.x<ArrayList>(state.handle.GetAlarms(), index, 'ϓ', 994)).SetAttendee(value);
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public int GetAlarmRepeatCount(int index)
          {
         int value = ((CalendarAlarm)ListItemGetter.x<ArrayList>(state.handle.GetAlarms(), index, 'ɮ', 607)).GetRepeatCount();
         return value;
          }
      
      public void SetAlarmRepeatCount(int index, int value)
          {
         try
         {
            ((CalendarAlarm)ListItemGetter.x<ArrayList>(state.handle.GetAlarms(), index, 'Β', 931)).SetRepeatCount(value);
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetAlarmSummary(int index)
          {
         object value = ((CalendarAlarm)ListItemGetter.x<ArrayList>(state.handle.GetAlarms(), index, 'δ', 901)).GetSummary();
         return (value as string);
          }
      
      public void SetAlarmSummary(int index, string value)
          {
         try
         {
            ((CalendarAlarm)ListItemGetter.x<ArrayList>(state.handle.GetAlarms(), index, '\u0380', 945)).SetSummary(value);
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetAlarmTrigger(int index)
          {
         object value = ((CalendarAlarm)ListItemGetter.x<ArrayList>(state.handle.GetAlarms(), index, ',', 29)).GetTrigger();
         return (value as string);
          }
      
      public void SetAlarmTrigger(int index, string value)
          {
         try
         {
            ((CalendarAlarm)ListItemGetter.x<ArrayList>(state.handle.GetAlarms(), index, '0', 1)).SetTrigger(value);
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetAttendees()
          {
         // Returns null if the handle gives back anything but a string.
         IEquatable<string> value = state.handle.GetAttendees();
         return (value as string);
          }
      
      /// <summary>
      /// Sets the value through L. The constructor cleared it to an empty string through the same
      /// call.
      /// </summary>
      public void SetAttendees(string value)
          {
         try
         {    state.handle.SetAttendees(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetAuthorization()
          {
         IEnumerable<char> value = state.handle.GetRequestAuthorization();
         return (value as string);
          }
      
      public void SetAuthorization(string value)
          {
         try
         {    state.handle.SetRequestAuthorization(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// The raw index behind GetAuthType; it is not range-checked here.
      /// </summary>
      public int GetAuthTypeIndex()
          {
         int value = state.handle.GetRequestAuthScheme();
         return value;
          }
      
      /// <summary>
      /// Turns the stored index into its name. For example, 4 gives "NTLM" and 7 throws. The
      /// exception from the default case is wrapped like any other ConnectionException.
      /// </summary>
      public string GetAuthType()
          {
         int index;
         object name;
         try
         {
            index = GetAuthTypeIndex();
            switch(index)
            {
               case 0:
               name = "BASIC";
               break;
               case 1:
               name = "DIGEST";
               break;
               case 2:
               name = "PROPRIETARY";
               break;
               case 3:
               name = "NONE";
               break;
               case 4:
               name = "NTLM";
               break;
               case 5:
               name = "NEGOTIATE";
               break;
               case 6:
               name = "OAUTH";
               break;
               default:
               // An index outside 0 to 6 has no name. It throws instead of returning null.
               throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", index, 
                  "' is invalid.", 831, 863));
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
         // The name is always one of the string literals above at this point, so the conversion
         // never yields null.
         return (name as string);
          }
      
      public void SetAuthTypeIndex(int value)
          {
         try
         {    state.handle.SetRequestAuthScheme(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Accepts only the names GetAuthType returns. A null value, a null result from the parser,
      /// or an unknown name each throws, and the stored index is left as it was.
      /// </summary>
      public void SetAuthType(string value)
          {
         try
         {
            if((value != null)){
               // The parsed form is what gets compared, not the raw argument. The error message
               // still quotes the raw argument.
               string parsed =  EnumParser.I<string>(value, 705, 712);
               if((parsed != null)){
                  // The == comparison is ordinal and case-sensitive on the parsed string.
                  if((parsed == "BASIC")){
                     SetAuthTypeIndex(0);
                  }
                  else{
                     if((parsed == "DIGEST")){
                        SetAuthTypeIndex(1);
                     }
                     else{
                        if((parsed == "PROPRIETARY")){
                           SetAuthTypeIndex(2);
                        }
                        else{
                           if((parsed == "NONE")){
                              SetAuthTypeIndex(3);
                           }
                           else{
                              if((parsed == "NTLM")){
                                 SetAuthTypeIndex(4);
                              }
                              else{
                                 if((parsed == "NEGOTIATE")){
                                    SetAuthTypeIndex(5);
                                 }
                                 else{
                                    if((parsed == "OAUTH")){
                                       SetAuthTypeIndex(6);
                                    }
                                    else{
                                       throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", 
                                        value, "' is invalid.", 'Ǭ', 'ǧ'));
                                    }
                                 }
                              }
                           }
                        }
                     }
                  }
               }
               else{
                  throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ǭ', 'ǧ'));
               }
            }
            else{
               // Null is refused before parsing, so the parser never sees it.
               throw new ConnectionException("The Enum string value can\'t be null.");
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetCategories()
          {
         object value = state.handle.GetCategories();
         return (value as string);
          }
      
      public void SetCategories(string value)
          {
         try
         {    state.handle.SetCategories(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetClassification()
          {
         object value = state.handle.GetClass();
         return (value as string);
          }
      
      public void SetClassification(string value)
          {
         try
         {    state.handle.PutResource(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetCompleted()
          {
         object value = state.handle.GetCompleted();
         return (value as string);
          }
      
      public void SetCompleted(string value)
          {
         try
         {    state.handle.SetCompleted(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Reports the handle's connection state through IsSessionConnected. It does not attempt to connect.
      /// </summary>
      public bool GetConnected()
          {
         bool value = state.handle.IsSessionConnected();
         return value;
          }
      
      /// <summary>
      /// Passing true or false asks the handle to connect or disconnect through SetConnected. Failures
      /// surface as MelmeTroException.
      /// </summary>
      public void SetConnected(bool value)
          {
         try
         {    state.handle.SetRequestConnected(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// The cookie methods all work on the list that GetRequestCookies returns. Indexes run from 0 to
      /// GetCookieCount() - 1.
      /// </summary>
      public void RemoveCookie(int index)
          {
         BusException.RemoveItemAt<ArrayList> (state.handle.GetRequestCookies(), index, 'N', '\u0008'); }
      
      public void ClearCookies()
          { ListClearer.ClearList<ArrayList> (state.handle.GetRequestCookies(), 'ƚ', 'ǉ'); }
      
      /// <summary>
      /// Appends a cookie with default values at the end of the list.
      /// </summary>
      public void AddCookieEntry()
          { SessionHandler.CollectState<ArrayList,object> (state.handle.GetRequestCookies(), new Cookie(), 207, 170); }
      
      public void AddCookieEntry(string name, string value)
          {
         SessionHandler.CollectState<ArrayList,object> (state.handle.GetRequestCookies(), new Cookie(name, value), 769, 868); }
      
      public int GetCookieCount()
          {
         int count = Pop3Connection.CountItems<ArrayList> (state.handle.GetRequestCookies(), 926, 'ϒ');
         return count;
          }
      
      public string GetCookieDomain(int index)
          {
         // The cast assumes every entry in GetRequestCookies's list is a Cookie.
         IComparable value = ((Cookie)ListItemGetter.x<ArrayList>(state.handle.GetRequestCookies(), index, '̔', 805)).GetDomain();
         return (value as string);
          }
      
      public string GetCookieExpires(int index)
          {
         IEnumerable<char> value = ((Cookie)ListItemGetter.x<ArrayList>(state.handle.GetRequestCookies(), index, 'Λ', 938)).GetExpires();
         return (value as string);
          }
      
      public string GetCookieName(int index)
          {
         IComparable<string> value = ((Cookie)ListItemGetter.x<ArrayList>(state.handle.GetRequestCookies(), index, 'Ŷ', 327)).GetName();
         return (value as string);
          }
      
      public void SetCookieName(int index, string value)
          {
         try
         {
            ((Cookie)ListItemGetter.x<ArrayList>(state.handle.GetRequestCookies(), index, '͔', 869)).SetName(value);
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetCookiePath(int index)
          {
         IComparable value = ((Cookie)ListItemGetter.x<ArrayList>(state.handle.GetRequestCookies(), index, 'Α', 928)).GetFrameworkLabel();
         return (value as string);
          }
      
      public bool GetCookieSecure(int index)
          {
         bool value = ((Cookie)ListItemGetter.x<ArrayList>(state.handle.GetRequestCookies(), index, 'Ι', 936)).GetSecure();
         return value;
          }
      
      public string GetCookieValue(int index)
          {
         IEquatable<string> value = ((Cookie)ListItemGetter.x<ArrayList>(state.handle.GetRequestCookies(), index, 'ˀ', 753)).GetValue();
         return (value as string);
          }
      
      public void SetCookieValue(int index, string value)
          {
         try
         {
            ((Cookie)ListItemGetter.x<ArrayList>(state.handle.GetRequestCookies(), index, '͈', 889)).SetValue(value);
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetCreated()
          {
         IComparable value = state.handle.GetCreated();
         return (value as string);
          }
      
      public void SetCreated(string value)
          {
         try
         {    state.handle.SetCreated(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// The custom-property methods all use the list that GetDepth() on the handle returns. They
      /// have nothing to do with the depth index read by GetDepthIndex.
      /// </summary>
      public void RemoveCustomProperty(int index)
          {
         BusException.RemoveItemAt<ArrayList> (state.handle.GetDepth(), index, 'ù', '¿'); }
      
      public void ClearCustomProperties()
          {
         ListClearer.ClearList<ArrayList> (state.handle.GetDepth(), '^', '\r'); }
      
      public void AddCustomPropertyEntry()
          {
         SessionHandler.CollectState<ArrayList,object> (state.handle.GetDepth(), new CalendarField(), 111, 10); }
      
      /// <summary>
      /// Appends an entry built from two strings. The three-string overload below adds one more
      /// field.
      /// </summary>
      public void AddCustomPropertyEntry(string first, string second)
          {
         SessionHandler.CollectState<ArrayList,object> (state.handle.GetDepth(), new CalendarField(first, second), 566, 595); }
      
      public void AddCustomPropertyEntry(string first, string second, string third)
          {
         SessionHandler.CollectState<ArrayList,object> (state.handle.GetDepth(), new CalendarField(first, second, third), 866, 775); }
      
      public int GetCustomPropertyCount()
          {
         int count = Pop3Connection.CountItems<ArrayList> (state.handle.GetDepth(), 434, 'Ǿ');
         return count;
          }
      
      public string GetCustomPropertyLabel(int index)
          {
         // The cast assumes every entry in this list is a CalendarField.
         IEquatable<string> value = ((CalendarField)ListItemGetter.x<ArrayList>(state.handle.GetDepth(), index, '_', 110)).GetLabel();
         return (value as string);
          }
      
      public void SetCustomPropertyLabel(int index, string value)
          {
         try
         {
            ((CalendarField)ListItemGetter.x<ArrayList>(state.handle.GetDepth(), index, 'Ǩ', 473)).SetLabel(value);
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetCustomPropertyValue(int index)
          {
         object value = ((CalendarField)ListItemGetter.x<ArrayList>(state.handle.GetDepth(), index, 'ɀ', 625)).GetValue();
         return (value as string);
          }
      
      public void SetCustomPropertyValue(int index, string value)
          {
         try
         {
            ((CalendarField)ListItemGetter.x<ArrayList>(state.handle.GetDepth(), index, '˷', 710)).SetValue(value);
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetCustomPropertyName(int index)
          {
         IComparable<string> value = ((CalendarField)ListItemGetter.x<ArrayList>(state.handle.GetDepth(), index, '̀', 881)).GetName();
         return (value as string);
          }
      
      public void SetCustomPropertyName(int index, string value)
          {
         try
         {
            ((CalendarField)ListItemGetter.x<ArrayList>(state.handle.GetDepth(), index, 'Ś', 363)).SetName(value);
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Reads the depth index through the DavConnection cast. The cast is needed to reach the
      /// int-returning GetDepth rather than the list-returning one used by the custom-property
      /// methods.
      /// </summary>
      public int GetDepthIndex()
          {
         int value = ((DavConnection)state.handle).GetDepth();
         return value;
          }
      
      /// <summary>
      /// Maps 0 to 3 onto UNSPECIFIED, RESOURCE_ONLY, IMMEDIATE_CHILDREN and INFINITY. Any other
      /// index throws, wrapped as MelmeTroException.
      /// </summary>
      public string GetDepth()
          {
         int index;
         object name;
         try
         {
            index = GetDepthIndex();
            switch(index)
            {
               case 0:
               name = "UNSPECIFIED";
               break;
               case 1:
               name = "RESOURCE_ONLY";
               break;
               case 2:
               name = "IMMEDIATE_CHILDREN";
               break;
               case 3:
               name = "INFINITY";
               break;
               default:
               throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", index, 
                  "' is invalid.", 445, 477));
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
         // A direct cast is enough here because every branch that reaches this line has set a
         // string.
         return (string)(name);
          }
      
      public void SetDepthIndex(int value)
          {
         try
         {    state.handle.SetDepth(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Accepts only the four names GetDepth returns. A null value, a failed parse, or an unknown
      /// name throws, and the index is left unchanged.
      /// </summary>
      public void SetDepth(string value)
          {
         try
         {
            if((value != null)){
               string parsed =  EnumParser.I<string>(value, 615, 622);
               if(parsed != null){
                  // Equality here goes through AreEqual on the parsed string, rather than the ==
                  // operator used by the auth-type setters.
                  if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                     "UNSPECIFIED", 'ɭ', 'ɐ')){
                     SetDepthIndex(0);
                  }
                  else{
                     if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                        "RESOURCE_ONLY", 'ū', 'Ŗ')){
                        SetDepthIndex(1);
                     }
                     else{
                        if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                           "IMMEDIATE_CHILDREN", '˘', '˥')){
                           SetDepthIndex(2);
                        }
                        else{
                           if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                              "INFINITY", 'ï', 'Ò')){
                              SetDepthIndex(3);
                           }
                           else{
                              throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
                           }
                        }
                     }
                  }
               }
               else{
                  throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
               }
            }
            else{
               throw new ConnectionException("The Enum string value can\'t be null.");
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetDescription()
          {
         IComparable<string> value = state.handle.GetDescription();
         return (value as string);
          }
      
      public void SetDescription(string value)
          {
         try
         {    state.handle.SetDescription(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetDisplayName()
          {
         object value = state.handle.GetDisplayName();
         return (value as string);
          }
      
      public void SetDisplayName(string value)
          {
         try
         {    state.handle.SetDisplayName(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetDueDate()
          {
         object value = state.handle.GetDuration();
         return (value as string);
          }
      
      public void SetDueDate(string value)
          {
         try
         {    state.handle.SetDueDate(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetDuration()
          {
         IConvertible value = state.handle.GetDtEnd();
         return (value as string);
          }
      
      public void SetDuration(string value)
          {
         try
         {    state.handle.MakeCollection(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetEndDate()
          {
         IEquatable<string> value = state.handle.GetTimeRangeStart();
         return (value as string);
          }
      
      public void SetEndDate(string value)
          {
         try
         {    state.handle.SetEndDate(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// The raw index behind GetEventType; it is not range-checked here.
      /// </summary>
      public int GetEventTypeIndex()
          {
         int value = state.handle.GetEventType();
         return value;
          }
      
      public string GetEventType()
          {
         int index;
         object name;
         try
         {
            index = GetEventTypeIndex();
            switch(index)
            {
               case 0:
               name = "EVENT";
               break;
               case 1:
               name = "TODO";
               break;
               case 2:
               name = "JOURNAL";
               break;
               case 3:
               name = "FREE_BUSY";
               break;
               default:
               throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", index, 
                  "' is invalid.", 544, 576));
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
         return (name as string);
          }
      
      public void SetEventTypeIndex(int value)
          {
         try
         {    state.handle.SetEventType(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Accepts only the four names GetEventType returns. Every failure throws before
      /// SetEventTypeIndex runs, so a bad name never changes the stored type.
      /// </summary>
      public void SetEventType(string value)
          {
         try
         {
            if((value != null)){
               string parsed =  EnumParser.I<string>(value, 97, 104);
               if(parsed != null){
                  if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                     "EVENT", 'ɀ', 'ɽ')){
                     SetEventTypeIndex(0);
                  }
                  else{
                     if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                        "TODO", 'ʊ', 'ʷ')){
                        SetEventTypeIndex(1);
                     }
                     else{
                        if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                           "JOURNAL", 'ʘ', 'ʥ')){
                           SetEventTypeIndex(2);
                        }
                        else{
                           if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                              "FREE_BUSY", '6', '\u000B')){
                              SetEventTypeIndex(3);
                           }
                           else{
                              throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
                           }
                        }
                     }
                  }
               }
               else{
                  throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
               }
            }
            else{
               throw new ConnectionException("The Enum string value can\'t be null.");
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Replaces the whole settings object behind GetFirewallConfig with a fresh FirewallSettings. Every value
      /// read through GetFirewallConfig afterwards comes from the new object.
      /// </summary>
      public void ResetProxy()
          {
         try
         {    state.handle.ApplyFirewallSettings(new FirewallSettings()); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// This and the following GetFirewallConfig-based accessors read and write fields of the object that
      /// ResetProxy last installed.
      /// </summary>
      public bool GetProxyEnabled()
          {
         bool value = state.handle.GetFirewallConfig().GetFrameworkLabel();
         return value;
          }
      
      public void SetProxyEnabled(bool value)
          {
         try
         {    state.handle.GetFirewallConfig().SetAutoDetect(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// The raw index behind GetProxyType; it is not range-checked here.
      /// </summary>
      public int GetProxyTypeIndex()
          {
         int value = state.handle.GetFirewallConfig().GetFirewallType();
         return value;
          }
      
      /// <summary>
      /// Maps 0 to 3 onto NONE, TUNNEL, SOCKS4 and SOCKS5. Any other index throws.
      /// </summary>
      public string GetProxyType()
          {
         int index;
         object name;
         try
         {
            index = GetProxyTypeIndex();
            switch(index)
            {
               case 0:
               name = "NONE";
               break;
               case 1:
               name = "TUNNEL";
               break;
               case 2:
               name = "SOCKS4";
               break;
               case 3:
               name = "SOCKS5";
               break;
               default:
               throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", index, 
                  "' is invalid.", 405, 501));
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
         return (name as string);
          }
      
      public void SetProxyTypeIndex(int value)
          {
         try
         {    state.handle.GetFirewallConfig().SetFirewallType(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Accepts only NONE, TUNNEL, SOCKS4 or SOCKS5 after parsing. Anything else throws without
      /// changing the type.
      /// </summary>
      public void SetProxyType(string value)
          {
         try
         {
            if((value != null)){
               string parsed =  EnumParser.I<string>(value, 151, 158);
               if(parsed != null){
                  if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                     "NONE", 'ˠ', '˝')){
                     SetProxyTypeIndex(0);
                  }
                  else{
                     if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                        "TUNNEL", 'ǌ', 'Ǳ')){
                        SetProxyTypeIndex(1);
                     }
                     else{
                        if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                           "SOCKS4", '\u001B', '&')){
                           SetProxyTypeIndex(2);
                        }
                        else{
                           if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                              "SOCKS5", '\u0013', '.')){
                              SetProxyTypeIndex(3);
                           }
                           else{
                              throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
                           }
                        }
                     }
                  }
               }
               else{
                  throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
               }
            }
            else{
               throw new ConnectionException("The Enum string value can\'t be null.");
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetFirewallHost()
          {
         IEquatable<string> value = state.handle.GetFirewallConfig().GetHost();
         return (value as string);
          }
      
      public void SetFirewallHost(string value)
          {
         try
         {    state.handle.GetFirewallConfig().SetHost(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetFirewallPassword()
          {
         IComparable<string> value = state.handle.GetFirewallConfig().GetPassword();
         return (value as string);
          }
      
      public void SetFirewallPassword(string value)
          {
         try
         {    state.handle.GetFirewallConfig().SetPassword(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public int GetProxyPort()
          {
         int value = state.handle.GetFirewallConfig().GetPort();
         return value;
          }
      
      public void SetProxyPort(int value)
          {
         try
         {    state.handle.GetFirewallConfig().SetPort(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetFirewallUser()
          {
         object value = state.handle.GetFirewallConfig().GetUser();
         return (value as string);
          }
      
      public void SetProxyHost(string value)
          {
         try
         {    state.handle.GetFirewallConfig().SetUser(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// The raw index behind GetRedirectPolicy; it matches the Redirect* constants.
      /// </summary>
      public int GetRedirectPolicyIndex()
          {
         int value = state.handle.GetRedirectPolicy();
         return value;
          }
      
      /// <summary>
      /// Maps 0 to 2 onto NEVER, ALWAYS and SAME_SCHEME. Any other index throws.
      /// </summary>
      public string GetRedirectPolicy()
          {
         int index;
         object name;
         try
         {
            index = GetRedirectPolicyIndex();
            switch(index)
            {
               case 0:
               name = "NEVER";
               break;
               case 1:
               name = "ALWAYS";
               break;
               case 2:
               name = "SAME_SCHEME";
               break;
               default:
               throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", index, 
                  "' is invalid.", 1016, 920));
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
         return (string)(name);
          }
      
      public void SetRedirectPolicyIndex(int value)
          {
         try
         {    state.handle.SetRedirectPolicy(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Accepts only the three names GetRedirectPolicy returns.
      /// </summary>
      public void SetRedirectPolicy(string value)
          {
         try
         {
            if((value != null)){
               string parsed =  EnumParser.I<string>(value, 861, 852);
               if((parsed != null)){
                  if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                     "NEVER", 'Į', 'ē')){
                     SetRedirectPolicyIndex(0);
                  }
                  else{
                     if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                        "ALWAYS", '̛', '̦')){
                        SetRedirectPolicyIndex(1);
                     }
                     else{
                        if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                           "SAME_SCHEME", '˯', '˒')){
                           SetRedirectPolicyIndex(2);
                        }
                        else{
                           throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
                        }
                     }
                  }
               }
               else{
                  throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
               }
            }
            else{
               throw new ConnectionException("The Enum string value can\'t be null.");
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// The free/busy methods only read from the list that n() returns. No method here adds to it
      /// or removes from it.
      /// </summary>
      public int GetFreeBusyCount()
          {
         int count = Pop3Connection.CountItems<ArrayList> (state.handle.GetFreeBusy(), 935, 'ϫ');
         return count;
          }
      
      public string GetFreeBusyType(int index)
          {
         // Each entry is a ValuePair. The type is taken from its second value, and the range below
         // from its first.
         object value = ((ValuePair)ListItemGetter.x<ArrayList>(state.handle.GetFreeBusy(), index, '̐', 801)).GetSecondValue();
         return (value as string);
          }
      
      public string GetFreeBusyRange(int index)
          {
         IEnumerable<char> value = ((ValuePair)ListItemGetter.x<ArrayList>(state.handle.GetFreeBusy(), index, 'ǵ', 452)).GetFirstValue();
         return (value as string);
          }
      
      public bool GetUseSsl()
          {
         bool value = state.handle.IsRequestIdle();
         return value;
          }
      
      public string GetLastModified()
          {
         IEnumerable value = state.handle.GetLastModified();
         return (value as string);
          }
      
      public void SetLastModified(string value)
          {
         try
         {    state.handle.SetLastModified(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetLocalHost()
          {
         IComparable value = state.handle.GetRangeHeader();
         return (value as string);
          }
      
      public void SetLocalHost(string value)
          {
         try
         {    state.handle.SetRangeHeader(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetLocation()
          {
         IComparable<string> value = state.handle.GetLocation();
         return (value as string);
          }
      
      public void SetLocation(string value)
          {
         try
         {    state.handle.SetLocation(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Replaces the lock settings returned by b() with a fresh ServerSettings. Owner, scope,
      /// timeout, token and type all go back to that object's defaults.
      /// </summary>
      public void ResetLock()
          {
         try
         {    state.handle.SetLockSettings(new ServerSettings()); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetLockType()
          {
         ICloneable value = state.handle.GetLockSettings().GetHint();
         return (value as string);
          }
      
      public void SetLockType(string value)
          {
         try
         {    state.handle.GetLockSettings().SetHint(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetLockOwner()
          {
         IEnumerable<char> value = state.handle.GetLockSettings().GetLabel();
         return (value as string);
          }
      
      public void SetLockOwner(string value)
          {
         try
         {    state.handle.GetLockSettings().SetLabel(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetLockScope()
          {
         IEnumerable value = state.handle.GetLockSettings().GetSecondText();
         return (value as string);
          }
      
      public void SetLockScope(string value)
          {
         try
         {    state.handle.GetLockSettings().SetSecondText(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// The lock timeout is an int held in the lock settings object. Nothing here checks it
      /// against a range.
      /// </summary>
      public int GetLockTimeout()
          {
         int value = state.handle.GetLockSettings().GetCount();
         return value;
          }
      
      public void SetLockTimeout(int value)
          {
         try
         {    state.handle.GetLockSettings().SetCount(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetLockToken()
          {
         object value = state.handle.GetLockSettings().GetFirstText();
         return (value as string);
          }
      
      public void SetLockToken(string value)
          {
         try
         {    state.handle.GetLockSettings().SetFirstText(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetOrganizer()
          {
         IComparable<string> value = state.handle.GetOrganizer();
         return (value as string);
          }
      
      public void SetOrganizer(string value)
          {
         try
         {    state.handle.SetOrganizer(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetProxyHost()
          {
         IConvertible value = state.handle.GetBaseUrl();
         return (value as string);
          }
      
      public void SetOtherHeaders(string value)
          {
         try
         {    state.handle.SetBaseUrl(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// The header methods all use the list that GetParameters() returns. Indexes run from 0 to this count -
      /// 1.
      /// </summary>
      public int GetHeaderCount()
          {
         int count = Pop3Connection.CountItems<ArrayList> (state.handle.GetParameters(), 206, '\u0082');
         return count;
          }
      
      public string GetHeaderField(int index)
          {
         // Field and value are stored in separate slots of the same entry. The field is read
         // through GetFrameworkLabel and written through SetText.
         IEnumerable value = ((TextAccumulator2)ListItemGetter.x<ArrayList>(state.handle.GetParameters(), index, 'ƍ', 444)).GetFrameworkLabel();
         return (value as string);
          }
      
      public void SetHeaderField(int index, string value)
          {
         try
         {
            ((TextAccumulator2)ListItemGetter.x<ArrayList>(state.handle.GetParameters(), index, 'ɨ', 601)).SetText(value);
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetHeaderValue(int index)
          {
         IComparable<string> value = ((TextAccumulator2)ListItemGetter.x<ArrayList>(state.handle.GetParameters(), index, '\u0003', 50)).GetBuffer();
         return (value as string);
          }
      
      public void SetHeaderValue(int index, string value)
          {
         try
         {
            ((TextAccumulator2)ListItemGetter.x<ArrayList>(state.handle.GetParameters(), index, 'ǈ', 505)).SetBuffer(value);
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetPassword()
          {
         object value = state.handle.GetOwnerText();
         return (value as string);
          }
      
      public void SetPassword(string value)
          {
         try
         {    state.handle.SetOwnerText(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public int GetTimeout()
          {
         int value = state.handle.GetSourcePath();
         return value;
          }
      
      public void SetTimeout(int value)
          {
         try
         {    state.handle.I(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Installs fresh default ProxySettings2. The overloads below install objects already filled
      /// with host and port, and optionally user and password.
      /// </summary>
      public void ResetProxyServer()
          {
         try
         {    state.handle.SetRequestProxy(new ProxySettings2()); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Replaces the whole proxy object at once, rather than changing host and port on the current
      /// one. Values set earlier through GetRequestProxy() are lost.
      /// </summary>
      public void SetProxyServer(string host, int port)
          {
         try
         {    state.handle.SetRequestProxy(new ProxySettings2(host, port)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetProxyServer(string host, int port, string user, string password)
          {
         try
         {    state.handle.SetRequestProxy(new ProxySettings2(host, port, user, password)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// The raw index behind GetAuthMethod; it is not range-checked here.
      /// </summary>
      public int GetAuthMethodIndex()
          {
         int value = state.handle.GetRequestProxy().GetFrameworkLabel();
         return value;
          }
      
      /// <summary>
      /// Names only indexes 0 to 5. Unlike GetAuthType, index 6 lands in the default case and
      /// throws.
      /// </summary>
      public string GetAuthMethod()
          {
         int index;
         object name;
         try
         {
            index = GetAuthMethodIndex();
            switch(index)
            {
               case 0:
               name = "BASIC";
               break;
               case 1:
               name = "DIGEST";
               break;
               case 2:
               name = "PROPRIETARY";
               break;
               case 3:
               name = "NONE";
               break;
               case 4:
               name = "NTLM";
               break;
               case 5:
               name = "NEGOTIATE";
               break;
               default:
               throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", index, 
                  "' is invalid.", 722, 690));
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
         return (name as string);
          }
      
      public void SetAuthMethodIndex(int value)
          {
         try
         {    state.handle.GetRequestProxy().SetStatus(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Accepts BASIC through NEGOTIATE. The name OAUTH is not in this chain, so it throws.
      /// </summary>
      public void SetAuthMethod(string value)
          {
         try
         {
            if((value != null)){
               string parsed =  EnumParser.I<string>(value, 391, 398);
               if(parsed != null){
                  if((parsed == "BASIC")){
                     SetAuthMethodIndex(0);
                  }
                  else{
                     if((parsed == "DIGEST")){
                        SetAuthMethodIndex(1);
                     }
                     else{
                        if((parsed == "PROPRIETARY")){
                           SetAuthMethodIndex(2);
                        }
                        else{
                           if((parsed == "NONE")){
                              SetAuthMethodIndex(3);
                           }
                           else{
                              if((parsed == "NTLM")){
                                 SetAuthMethodIndex(4);
                              }
                              else{
                                 if((parsed == "NEGOTIATE")){
                                    SetAuthMethodIndex(5);
                                 }
                                 else{
                                    throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", 
                                       value, "' is invalid.", 'Ʀ', 'ƭ'));
                                 }
                              }
                           }
                        }
                     }
                  }
               }
               else{
                  throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ʀ', 'ƭ'));
               }
            }
            else{
               throw new ConnectionException("The Enum string value can\'t be null.");
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public bool GetProxyAutoDetect()
          {
         bool value = state.handle.GetRequestProxy().IsEnabled();
         return value;
          }
      
      public void SetProxyAutoDetect(bool value)
          {
         try
         {    state.handle.GetRequestProxy().SetEnabled(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetProxyPassword()
          {
         IComparable value = state.handle.GetRequestProxy().GetPassword();
         return (value as string);
          }
      
      public void SetProxyPassword(string value)
          {
         try
         {    state.handle.GetRequestProxy().SetPassword(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public int GetProxyServerPort()
          {
         int value = state.handle.GetRequestProxy().GetPort();
         return value;
          }
      
      public void SetProxyServerPort(int value)
          {
         try
         {    state.handle.GetRequestProxy().SetPort(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetProxyServerName()
          {
         object value = state.handle.GetRequestProxy().GetServerUrl();
         return (value as string);
          }
      
      public void SetProxyServerName(string value)
          {
         try
         {    state.handle.GetRequestProxy().SetServerUrl(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// The raw mode index behind GetAuthSchemeName; it is not range-checked here.
      /// </summary>
      public int GetAuthScheme()
          {
         int value = state.handle.GetRequestProxy().GetMode();
         return value;
          }
      
      /// <summary>
      /// Maps 0 to 3 onto AUTOMATIC, ALWAYS, NEVER and TUNNEL. Any other index throws.
      /// </summary>
      public string GetAuthSchemeName()
          {
         int index;
         object name;
         try
         {
            index = GetAuthScheme();
            switch(index)
            {
               case 0:
               name = "AUTOMATIC";
               break;
               case 1:
               name = "ALWAYS";
               break;
               case 2:
               name = "NEVER";
               break;
               case 3:
               name = "TUNNEL";
               break;
               default:
               throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", index, 
                  "' is invalid.", 481, 385));
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
         return (name as string);
          }
      
      public void SetAuthSchemeIndex(int value)
          {
         try
         {    state.handle.GetRequestProxy().SetMode(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Accepts only the four names GetAuthSchemeName returns.
      /// </summary>
      public void SetAuthSchemeName(string value)
          {
         try
         {
            if((value != null)){
               string parsed =  EnumParser.I<string>(value, 175, 166);
               if(parsed != null){
                  if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                     "AUTOMATIC", 'ŷ', 'Ŋ')){
                     SetAuthSchemeIndex(0);
                  }
                  else{
                     if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                        "ALWAYS", '"', '\u001F')){
                        SetAuthSchemeIndex(1);
                     }
                     else{
                        if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                           "NEVER", 'S', 'n')){
                           SetAuthSchemeIndex(2);
                        }
                        else{
                           if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                              "TUNNEL", 'ʂ', 'ʿ')){
                              SetAuthSchemeIndex(3);
                           }
                           else{
                              throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
                           }
                        }
                     }
                  }
               }
               else{
                  throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
               }
            }
            else{
               throw new ConnectionException("The Enum string value can\'t be null.");
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetProxyUser()
          {
         ICloneable value = state.handle.GetRequestProxy().GetUserName();
         return (value as string);
          }
      
      public void SetProxyUser(string value)
          {
         try
         {    state.handle.GetRequestProxy().SetUserName(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Replaces the recurrence settings returned by GetLockOwner() with a fresh ConnectionInfo3.
      /// All five recurrence fields go back to that object's defaults.
      /// </summary>
      public void ResetRecurrence()
          {
         try
         {    state.handle.SetRecurrence(new ConnectionInfo3()); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetRecurrenceDates()
          {
         IEnumerable<char> value = state.handle.GetLockOwner().GetFirstValue();
         return (value as string);
          }
      
      public void SetRecurrenceDates(string value)
          {
         try
         {    state.handle.GetLockOwner().SetFirstValue(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetRecurrenceExceptionDates()
          {
         object value = state.handle.GetLockOwner().GetUserName();
         return (value as string);
          }
      
      public void SetRecurrenceExceptionDates(string value)
          {
         try
         {    state.handle.GetLockOwner().SetUserName(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetRecurrenceExceptionRule()
          {
         IComparable<string> value = state.handle.GetLockOwner().GetSecretValue();
         return (value as string);
          }
      
      public void SetRecurrenceExceptionRule(string value)
          {
         try
         {    state.handle.GetLockOwner().SetSecretValue(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetRecurrenceId()
          {
         object value = state.handle.GetLockOwner().GetTokenValue();
         return (value as string);
          }
      
      public void SetRecurrenceId(string value)
          {
         try
         {    state.handle.GetLockOwner().SetTokenValue(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetRecurrenceRule()
          {
         object value = state.handle.GetLockOwner().GetServerName();
         return (value as string);
          }
      
      public void SetRecurrenceRule(string value)
          {
         try
         {    state.handle.GetLockOwner().SetServerName(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Replaces the report filter returned by GetNamespaceList() with a fresh EventRecord. All
      /// Filter* values go back to that object's defaults.
      /// </summary>
      public void ResetReportFilter()
          {
         try
         {    state.handle.SetReportFilter(new EventRecord()); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetFilterAlarmEnd()
          {
         IConvertible value = state.handle.GetNamespaceList().GetDescription();
         return (value as string);
          }
      
      public void SetFilterAlarmEnd(string value)
          {
         try
         {    state.handle.GetNamespaceList().SetDescription(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetFilterAlarmStart()
          {
         object value = state.handle.GetNamespaceList().GetName();
         return (value as string);
          }
      
      public void SetFilterAlarmStart(string value)
          {
         try
         {    state.handle.GetNamespaceList().SetName(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetFilterCustom()
          {
         object value = state.handle.GetNamespaceList().GetKey();
         return (value as string);
          }
      
      public void SetFilterCustom(string value)
          {
         try
         {    state.handle.GetNamespaceList().SetKey(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetFilterEndDate()
          {
         object value = state.handle.GetNamespaceList().GetFirstLine();
         return (value as string);
          }
      
      public void SetFilterEndDate(string value)
          {
         try
         {    state.handle.GetNamespaceList().SetFirstLine(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// The raw index behind GetCalendarItemType. This range runs 0 to 4, one wider than the
      /// event-type range.
      /// </summary>
      public int GetCalendarItemIndex()
          {
         int value = state.handle.GetNamespaceList().GetEventType();
         return value;
          }
      
      /// <summary>
      /// Same names as GetEventType plus ALL at index 4, which exists only for the report filter.
      /// </summary>
      public string GetCalendarItemType()
          {
         int index;
         object name;
         try
         {
            index = GetCalendarItemIndex();
            switch(index)
            {
               case 0:
               name = "EVENT";
               break;
               case 1:
               name = "TODO";
               break;
               case 2:
               name = "JOURNAL";
               break;
               case 3:
               name = "FREE_BUSY";
               break;
               case 4:
               name = "ALL";
               break;
               default:
               throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", index, 
                  "' is invalid.", 377, 281));
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
         return (string)(name);
          }
      
      public void SetCalendarItemIndex(int value)
          {
         try
         {    state.handle.GetNamespaceList().SetEventType(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Accepts the four event-type names plus ALL. Anything else throws without changing the
      /// filter.
      /// </summary>
      public void SetCalendarItemType(string value)
          {
         try
         {
            if((value != null)){
               string parsed =  EnumParser.I<string>(value, 593, 600);
               if(parsed != null){
                  if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                     "EVENT", '÷', 'Ê')){
                     SetCalendarItemIndex(0);
                  }
                  else{
                     if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                        "TODO", 'ȵ', 'Ȉ')){
                        SetCalendarItemIndex(1);
                     }
                     else{
                        if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                           "JOURNAL", 'Ś', 'ŧ')){
                           SetCalendarItemIndex(2);
                        }
                        else{
                           if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                              "FREE_BUSY", '^', 'c')){
                              SetCalendarItemIndex(3);
                           }
                           else{
                              if(MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(parsed, 
                                 "ALL", '\u009C', '¡')){
                                 SetCalendarItemIndex(4);
                              }
                              else{
                                 throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
                              }
                           }
                        }
                     }
                  }
               }
               else{
                  throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
               }
            }
            else{
               throw new ConnectionException("The Enum string value can\'t be null.");
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetFilterProperty()
          {
         IConvertible value = state.handle.GetNamespaceList().GetTag();
         return (value as string);
          }
      
      public void SetFilterProperty(string value)
          {
         try
         {    state.handle.GetNamespaceList().SetTag(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetFilterRecurEnd()
          {
         IEnumerable<char> value = state.handle.GetNamespaceList().GetLocation();
         return (value as string);
          }
      
      public void SetFilterRecurEnd(string value)
          {
         try
         {    state.handle.GetNamespaceList().SetLocation(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetFilterRecurStart()
          {
         IConvertible value = state.handle.GetNamespaceList().GetOwner();
         return (value as string);
          }
      
      public void SetFilterRecurStart(string value)
          {
         try
         {    state.handle.GetNamespaceList().SetOwner(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public bool GetFilterReturnData()
          {
         bool value = state.handle.GetNamespaceList().IsEnabled();
         return value;
          }
      
      public void SetFilterReturnData(bool value)
          {
         try
         {    state.handle.GetNamespaceList().SetEnabled(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetFilterStartDate()
          {
         IEnumerable<char> value = state.handle.GetNamespaceList().GetNote();
         return (value as string);
          }
      
      public void SetFilterStartDate(string value)
          {
         try
         {    state.handle.GetNamespaceList().SetNote(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetFilterUid()
          {
         IEnumerable value = state.handle.GetNamespaceList().GetSecondLine();
         return (value as string);
          }
      
      public void SetFilterUid(string value)
          {
         try
         {    state.handle.GetNamespaceList().SetSecondLine(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public int GetBufferSize()
          {
         int value = state.handle.GetBufferSize();
         return value;
          }
      
      public void SetBufferSize(int value)
          {
         try
         {    state.handle.k(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Replaces the accepted-certificate record with an empty CertificateRecord. Every
      /// AcceptedCert value read through GetTrustedServerCertificate() afterwards comes from that new record.
      /// </summary>
      public void ResetAcceptedCert()
          {
         try
         {    state.handle.SetTrustedServerCertificate(new CertificateRecord()); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetAcceptedCert(string value)
          {
         try
         {    state.handle.SetTrustedServerCertificate(new CertificateRecord(value)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// A null array is passed through as null without calling CloneObject. A non-null array goes
      /// through CloneObject before it is handed to the record.
      /// </summary>
      public void SetAcceptedCert(byte[] data)
          {
         try
         {    state.handle.SetTrustedServerCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 708, 'ˉ') : null)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// storeType uses the indexes that GetCertStoreType names, 0 to 17. store and password are
      /// passed to the record as given.
      /// </summary>
      public void SetAcceptedCert(int storeType, string store, string password, string subject)
          {
         try
         {    state.handle.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, subject)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetAcceptedCert(int storeType, string store, string password, byte[] data)
          {
         try
         {    state.handle.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 724, '˙') : null)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetAcceptedCert(int storeType, byte[] store, string password, string subject)
          {
         try
         {    state.handle.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 622, 'ɣ') : null, password, subject)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetAcceptedCert(int storeType, byte[] store, string password, byte[] data)
          {
         try
         {    state.handle.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 450, 'Ǐ') : null, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 529, 'Ȝ') : null)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetAcceptedCertValidFrom()
          {
         object value = state.handle.GetTrustedServerCertificate().GetValidFromText();
         return (value as string);
          }
      
      /// <summary>
      /// Returns null if the record gives back something other than a byte array.
      /// </summary>
      public byte[] GetAcceptedCertExportData()
          {
         Array value = state.handle.GetTrustedServerCertificate().GetExportData();
         return (value as byte[]);
          }
      
      public void SetAcceptedCertData(byte[] data)
          {
         try
         {    state.handle.GetTrustedServerCertificate().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 766, '˳') : null); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Hands the selected range to SliceBytes. Checking that offset and length fit inside data is
      /// left to that helper.
      /// </summary>
      public void SetAcceptedCertData(byte[] data, int offset, int length)
          {
         try
         {    state.handle.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Turns the string into bytes through EncodeDefault before loading it as certificate data.
      /// </summary>
      public void SetAcceptedCertData(string value)
          {
         try
         {    state.handle.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetAcceptedCertValidTo()
          {
         IComparable<string> value = state.handle.GetTrustedServerCertificate().GetValidToText();
         return (value as string);
          }
      
      public string GetAcceptedCertEnhancedKeyUsage()
          {
         object value = state.handle.GetTrustedServerCertificate().GetEnhancedKeyUsage();
         return (value as string);
          }
      
      public void SetAcceptedCertEnhancedKeyUsage(string value)
          {
         try
         {    state.handle.GetTrustedServerCertificate().SetEnhancedKeyUsage(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetAcceptedCertSshPublicKey()
          {
         IComparable<string> value = state.handle.GetTrustedServerCertificate().GetSshPublicKey();
         return (value as string);
          }
      
      public string GetAcceptedCertSerialNumber()
          {
         object value = state.handle.GetTrustedServerCertificate().GetSerialNumber();
         return (value as string);
          }
      
      public string GetAcceptedCertTextData()
          {
         IEnumerable<char> value = state.handle.GetTrustedServerCertificate().GetTextData();
         return (value as string);
          }
      
      public bool GetAcceptedCertHasPrivateKey()
          {
         bool value = state.handle.GetTrustedServerCertificate().HasPrivateKey();
         return value;
          }
      
      public string GetAcceptedCertKeyContainer()
          {
         object value = state.handle.GetTrustedServerCertificate().GetKeyContainer();
         return (value as string);
          }
      
      public string GetAcceptedCertCharData()
          {
         IEnumerable value = state.handle.GetTrustedServerCertificate().GetCharData();
         return (value as string);
          }
      
      public string GetAcceptedCertKeyAlgorithm()
          {
         object value = state.handle.GetTrustedServerCertificate().GetKeyAlgorithmName();
         return (value as string);
          }
      
      public void SetAcceptedCertKeyAlgorithm(string value)
          {
         try
         {    state.handle.GetTrustedServerCertificate().SetKeyAlgorithm(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public int GetAcceptedCertVersion()
          {
         int value = state.handle.GetTrustedServerCertificate().GetVersion();
         return value;
          }
      
      public string GetAcceptedCertFriendlyName()
          {
         IEnumerable value = state.handle.GetTrustedServerCertificate().GetFriendlyName();
         return (value as string);
          }
      
      public string GetAcceptedCertSubjectSummary()
          {
         IEnumerable<char> value = state.handle.GetTrustedServerCertificate().GetSubjectSummary();
         return (value as string);
          }
      
      public byte[] GetAcceptedCertStore()
          {
         Array value = state.handle.GetTrustedServerCertificate().GetStoreBytes();
         return (value as byte[]);
          }
      
      public void SetAcceptedCertStore(byte[] data)
          {
         try
         {    state.handle.GetTrustedServerCertificate().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 1003, 'Ϧ') : null); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetAcceptedCertStore(byte[] data, int offset, int length)
          {
         try
         {    state.handle.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetAcceptedCertStore(string value)
          {
         try
         {    state.handle.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetAcceptedCertStorePath()
          {
         ICloneable value = state.handle.GetTrustedServerCertificate().GetDotNetLabelText();
         return (value as string);
          }
      
      public void SetAcceptedCertStorePath(string value)
          {
         try
         {    state.handle.GetTrustedServerCertificate().SetStorePath(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// The raw store-type index behind GetCertStoreType; it is not range-checked here.
      /// </summary>
      public int GetCertStoreIndex()
          {
         int value = state.handle.GetTrustedServerCertificate().GetStoreType();
         return value;
          }
      
      /// <summary>
      /// Names indexes 0 to 17. The same table appears in the client and server certificate
      /// versions, and all three must stay in step.
      /// </summary>
      public string GetCertStoreType()
          {
         int index;
         object name;
         try
         {
            index = GetCertStoreIndex();
            switch(index)
            {
               case 0:
               name = "USER";
               break;
               case 1:
               name = "MACHINE";
               break;
               case 2:
               name = "PFXFILE";
               break;
               case 3:
               name = "PFXBLOB";
               break;
               case 4:
               name = "JKSFILE";
               break;
               case 5:
               name = "JKSBLOB";
               break;
               case 6:
               name = "PEMKEY_FILE";
               break;
               case 7:
               name = "PEMKEY_BLOB";
               break;
               case 8:
               name = "PUBLIC_KEY_FILE";
               break;
               case 9:
               name = "PUBLIC_KEY_BLOB";
               break;
               case 10:
               name = "SSHPUBLIC_KEY_BLOB";
               break;
               case 11:
               name = "P7BFILE";
               break;
               case 12:
               name = "P7BBLOB";
               break;
               case 13:
               name = "SSHPUBLIC_KEY_FILE";
               break;
               case 14:
               name = "PPKFILE";
               break;
               case 15:
               name = "PPKBLOB";
               break;
               case 16:
               name = "XMLFILE";
               break;
               case 17:
               name = "XMLBLOB";
               break;
               default:
               throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", index, 
                  "' is invalid.", 71, 39));
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
         return (string)(name);
          }
      
      public void SetCertStoreIndex(int value)
          {
         try
         {    state.handle.GetTrustedServerCertificate().SetStoreType(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Accepts exactly the 18 names GetCertStoreType returns, matched case-sensitively after
      /// parsing. Anything else throws without changing the store type.
      /// </summary>
      public void SetCertStoreType(string value)
          {
         try
         {
            if((value != null)){
               string parsed =  EnumParser.I<string>(value, 671, 662);
               if(parsed != null){
                  if((parsed == "USER")){
                     SetCertStoreIndex(0);
                  }
                  else{
                     if((parsed == "MACHINE")){
                        SetCertStoreIndex(1);
                     }
                     else{
                        if((parsed == "PFXFILE")){
                           SetCertStoreIndex(2);
                        }
                        else{
                           if((parsed == "PFXBLOB")){
                              SetCertStoreIndex(3);
                           }
                           else{
                              if((parsed == "JKSFILE")){
                                 SetCertStoreIndex(4);
                              }
                              else{
                                 if((parsed == "JKSBLOB")){
                                    SetCertStoreIndex(5);
                                 }
                                 else{
                                    if((parsed == "PEMKEY_FILE")){
                                       SetCertStoreIndex(6);
                                    }
                                    else{
                                       if((parsed == "PEMKEY_BLOB")){
                                          SetCertStoreIndex(7);
                                       }
                                       else{
                                          if((parsed == "PUBLIC_KEY_FILE")){
                                             SetCertStoreIndex(8);
                                          }
                                          else{
                                             if((parsed == "PUBLIC_KEY_BLOB")){
                                                SetCertStoreIndex(9);
                                             }
                                             else{
                                                if((parsed == "SSHPUBLIC_KEY_BLOB")){
                                                   SetCertStoreIndex(10);
                                                }
                                                else{
                                                   if((parsed == "P7BFILE")){
                                                      SetCertStoreIndex(11);
                                                   }
                                                   else{
                                                      if((parsed == "P7BBLOB")){
                                                         SetCertStoreIndex(12);
                                                      }
                                                      else{
                                                         if((parsed == "SSHPUBLIC_KEY_FILE")){
                                                            SetCertStoreIndex(13);
                                                         }
                                                         else{
                                                            if((parsed == "PPKFILE")){
                                                               SetCertStoreIndex(14);
                                                            }
                                                            else{
                                                               if((parsed == "PPKBLOB")){
                                                                  SetCertStoreIndex(15);
                                                               }
                                                               else{
                                                                  if((parsed == "XMLFILE")){
                                                                     SetCertStoreIndex(16);
                                                                  }
                                                                  else{
                                                                     if((parsed == "XMLBLOB")){
                                                                        SetCertStoreIndex(17);
                                                                     }
                                                                     else{
                                                                        throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", 
                                                                           value, "' is invalid.", 'Λ', 'ΐ'));
                                                                     }
                                                                  }
                                                               }
                                                            }
                                                         }
                                                      }
                                                   }
                                                }
                                             }
                                          }
                                       }
                                    }
                                 }
                              }
                           }
                        }
                     }
                  }
               }
               else{
                  throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'Λ', 'ΐ'));
               }
            }
            else{
               throw new ConnectionException("The Enum string value can\'t be null.");
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetAcceptedCertSubject()
          {
         ICloneable value = state.handle.GetTrustedServerCertificate().GetSubjectName();
         return (value as string);
          }
      
      /// <summary>
      /// Setting the subject goes through LoadBySubject, so it selects a certificate from the
      /// current store rather than just storing text.
      /// </summary>
      public void SetAcceptedCertSubject(string value)
          {
         try
         {    state.handle.GetTrustedServerCertificate().LoadBySubject(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetAcceptedCertSubjectAltNames()
          {
         object value = state.handle.GetTrustedServerCertificate().GetSubjectAltNameText();
         return (value as string);
          }
      
      public string GetAcceptedCertThumbprint()
          {
         IEnumerable value = state.handle.GetTrustedServerCertificate().GetThumbprintText();
         return (value as string);
          }
      
      public string GetAcceptedCertIssuer()
          {
         ICloneable value = state.handle.GetTrustedServerCertificate().GetIssuerText();
         return (value as string);
          }
      
      public string GetAcceptedCertKeyUsage()
          {
         ICloneable value = state.handle.GetTrustedServerCertificate().GetKeyUsageText();
         return (value as string);
          }
      
      public void SetAcceptedCertKeyUsage(string value)
          {
         try
         {    state.handle.GetTrustedServerCertificate().SetKeyUsageText(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public int GetAcceptedCertKeyUsageFlags()
          {
         int value = state.handle.GetTrustedServerCertificate().GetKeyUsageFlags();
         return value;
          }
      
      public void SetAcceptedCertKeyUsageFlags(int value)
          {
         try
         {    state.handle.GetTrustedServerCertificate().SetKeyUsageFlags(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetAcceptedCertPrivateKeyName()
          {
         object value = state.handle.GetTrustedServerCertificate().GetPrivateKeyName();
         return (value as string);
          }
      
      /// <summary>
      /// Same pattern as the accepted certificate, but applied to the client certificate through SetSslClientCertificate
      /// and GetSslClientCertificate.
      /// </summary>
      public void ResetClientCert()
          {
         try
         {    state.handle.SetSslClientCertificate(new CertificateRecord()); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetClientCert(string value)
          {
         try
         {    state.handle.SetSslClientCertificate(new CertificateRecord(value)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// A null array is passed as null. A non-null one goes through CloneObject first, as in the
      /// accepted-certificate overloads.
      /// </summary>
      public void SetClientCert(byte[] data)
          {
         try
         {    state.handle.SetSslClientCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 681, 'ʤ') : null)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetClientCert(int storeType, string store, string password, string subject)
          {
         try
         {    state.handle.SetSslClientCertificate(new CertificateRecord(storeType, store, password, subject)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetClientCert(int storeType, string store, string password, byte[] data)
          {
         try
         {    state.handle.SetSslClientCertificate(new CertificateRecord(storeType, store, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 581, 'Ɉ') : null)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetClientCert(int storeType, byte[] store, string password, string subject)
          {
         try
         {    state.handle.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 240, 'ý') : null, password, subject)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetClientCert(int storeType, byte[] store, string password, byte[] data)
          {
         try
         {    state.handle.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 4, '\t') : null, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 147, '\u009E') : null)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetClientCertValidFrom()
          {
         IEquatable<string> value = state.handle.GetSslClientCertificate().GetValidFromText();
         return (value as string);
          }
      
      public byte[] GetClientCertExportData()
          {
         Array value = state.handle.GetSslClientCertificate().GetExportData();
         return (value as byte[]);
          }
      
      public void SetClientCertData(byte[] data)
          {
         try
         {    state.handle.GetSslClientCertificate().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 511, 'ǲ') : null); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetClientCertData(byte[] data, int offset, int length)
          {
         try
         {    state.handle.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetClientCertData(string value)
          {
         try
         {    state.handle.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetClientCertValidTo()
          {
         ICloneable value = state.handle.GetSslClientCertificate().GetValidToText();
         return (value as string);
          }
      
      public string GetClientCertEnhancedKeyUsage()
          {
         object value = state.handle.GetSslClientCertificate().GetEnhancedKeyUsage();
         return (value as string);
          }
      
      public void SetClientCertEnhancedKeyUsage(string value)
          {
         try
         {    state.handle.GetSslClientCertificate().SetEnhancedKeyUsage(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetClientCertSshPublicKey()
          {
         object value = state.handle.GetSslClientCertificate().GetSshPublicKey();
         return (value as string);
          }
      
      public string GetClientCertSerialNumber()
          {
         IConvertible value = state.handle.GetSslClientCertificate().GetSerialNumber();
         return (value as string);
          }
      
      public string GetClientCertTextData()
          {
         IConvertible value = state.handle.GetSslClientCertificate().GetTextData();
         return (value as string);
          }
      
      public bool GetClientCertHasPrivateKey()
          {
         bool value = state.handle.GetSslClientCertificate().HasPrivateKey();
         return value;
          }
      
      public string GetClientCertKeyContainer()
          {
         IConvertible value = state.handle.GetSslClientCertificate().GetKeyContainer();
         return (value as string);
          }
      
      public string GetClientCertCharData()
          {
         object value = state.handle.GetSslClientCertificate().GetCharData();
         return (value as string);
          }
      
      public string GetClientCertKeyAlgorithm()
          {
         object value = state.handle.GetSslClientCertificate().GetKeyAlgorithmName();
         return (value as string);
          }
      
      public void SetClientCertKeyAlgorithm(string value)
          {
         try
         {    state.handle.GetSslClientCertificate().SetKeyAlgorithm(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public int GetClientCertVersion()
          {
         int value = state.handle.GetSslClientCertificate().GetVersion();
         return value;
          }
      
      public string GetClientCertFriendlyName()
          {
         IEnumerable<char> value = state.handle.GetSslClientCertificate().GetFriendlyName();
         return (value as string);
          }
      
      public string GetClientCertSubjectSummary()
          {
         ICloneable value = state.handle.GetSslClientCertificate().GetSubjectSummary();
         return (value as string);
          }
      
      public byte[] GetClientCertStore()
          {
         object value = state.handle.GetSslClientCertificate().GetStoreBytes();
         return (value as byte[]);
          }
      
      public void SetClientCertStore(byte[] data)
          {
         try
         {    state.handle.GetSslClientCertificate().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 633, 'ɴ') : null); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetClientCertStore(byte[] data, int offset, int length)
          {
         try
         {    state.handle.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetClientCertStore(string value)
          {
         try
         {    state.handle.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetClientCertStorePath()
          {
         IConvertible value = state.handle.GetSslClientCertificate().GetDotNetLabelText();
         return (value as string);
          }
      
      public void SetClientCertStorePath(string value)
          {
         try
         {    state.handle.GetSslClientCertificate().SetStorePath(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// The raw store-type index for the client certificate; it uses the same 0 to 17 table.
      /// </summary>
      public int GetCertStoreIndexAlt()
          {
         int value = state.handle.GetSslClientCertificate().GetStoreType();
         return value;
          }
      
      /// <summary>
      /// Client-certificate copy of the store-type table. Keep it identical to the other two.
      /// </summary>
      public string GetCertStoreTypeAlt()
          {
         int index;
         object name;
         try
         {
            index = GetCertStoreIndexAlt();
            switch(index)
            {
               case 0:
               name = "USER";
               break;
               case 1:
               name = "MACHINE";
               break;
               case 2:
               name = "PFXFILE";
               break;
               case 3:
               name = "PFXBLOB";
               break;
               case 4:
               name = "JKSFILE";
               break;
               case 5:
               name = "JKSBLOB";
               break;
               case 6:
               name = "PEMKEY_FILE";
               break;
               case 7:
               name = "PEMKEY_BLOB";
               break;
               case 8:
               name = "PUBLIC_KEY_FILE";
               break;
               case 9:
               name = "PUBLIC_KEY_BLOB";
               break;
               case 10:
               name = "SSHPUBLIC_KEY_BLOB";
               break;
               case 11:
               name = "P7BFILE";
               break;
               case 12:
               name = "P7BBLOB";
               break;
               case 13:
               name = "SSHPUBLIC_KEY_FILE";
               break;
               case 14:
               name = "PPKFILE";
               break;
               case 15:
               name = "PPKBLOB";
               break;
               case 16:
               name = "XMLFILE";
               break;
               case 17:
               name = "XMLBLOB";
               break;
               default:
               throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", index, 
                  "' is invalid.", 239, 143));
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
         return (name as string);
          }
      
      public void SetCertStoreIndexAlt(int value)
          {
         try
         {    state.handle.GetSslClientCertificate().SetStoreType(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Client-certificate counterpart of SetCertStoreType, with the same 18 accepted names.
      /// </summary>
      public void SetCertStoreTypeAlt(string value)
          {
         try
         {
            if((value != null)){
               string parsed =  EnumParser.I<string>(value, 986, 979);
               if(parsed != null){
                  if((parsed == "USER")){
                     SetCertStoreIndexAlt(0);
                  }
                  else{
                     if((parsed == "MACHINE")){
                        SetCertStoreIndexAlt(1);
                     }
                     else{
                        if((parsed == "PFXFILE")){
                           SetCertStoreIndexAlt(2);
                        }
                        else{
                           if((parsed == "PFXBLOB")){
                              SetCertStoreIndexAlt(3);
                           }
                           else{
                              if((parsed == "JKSFILE")){
                                 SetCertStoreIndexAlt(4);
                              }
                              else{
                                 if((parsed == "JKSBLOB")){
                                    SetCertStoreIndexAlt(5);
                                 }
                                 else{
                                    if((parsed == "PEMKEY_FILE")){
                                       SetCertStoreIndexAlt(6);
                                    }
                                    else{
                                       if((parsed == "PEMKEY_BLOB")){
                                          SetCertStoreIndexAlt(7);
                                       }
                                       else{
                                          if((parsed == "PUBLIC_KEY_FILE")){
                                             SetCertStoreIndexAlt(8);
                                          }
                                          else{
                                             if((parsed == "PUBLIC_KEY_BLOB")){
                                                SetCertStoreIndexAlt(9);
                                             }
                                             else{
                                                if((parsed == "SSHPUBLIC_KEY_BLOB")){
                                                   SetCertStoreIndexAlt(10);
                                                }
                                                else{
                                                   if((parsed == "P7BFILE")){
                                                      SetCertStoreIndexAlt(11);
                                                   }
                                                   else{
                                                      if((parsed == "P7BBLOB")){
                                                         SetCertStoreIndexAlt(12);
                                                      }
                                                      else{
                                                         if((parsed == "SSHPUBLIC_KEY_FILE")){
                                                            SetCertStoreIndexAlt(13);
                                                         }
                                                         else{
                                                            if((parsed == "PPKFILE")){
                                                               SetCertStoreIndexAlt(14);
                                                            }
                                                            else{
                                                               if((parsed == "PPKBLOB")){
                                                                  SetCertStoreIndexAlt(15);
                                                               }
                                                               else{
                                                                  if((parsed == "XMLFILE")){
                                                                     SetCertStoreIndexAlt(16);
                                                                  }
                                                                  else{
                                                                     if((parsed == "XMLBLOB")){
                                                                        SetCertStoreIndexAlt(17);
                                                                     }
                                                                     else{
                                                                        throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", 
                                                                           value, "' is invalid.", 'ɼ', 'ɷ'));
                                                                     }
                                                                  }
                                                               }
                                                            }
                                                         }
                                                      }
                                                   }
                                                }
                                             }
                                          }
                                       }
                                    }
                                 }
                              }
                           }
                        }
                     }
                  }
               }
               else{
                  throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 
                     'ɼ', 'ɷ'));
               }
            }
            else{
               throw new ConnectionException("The Enum string value can\'t be null.");
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetClientCertSubject()
          {
         IConvertible value = state.handle.GetSslClientCertificate().GetSubjectName();
         return (value as string);
          }
      
      public void SetClientCertSubject(string value)
          {
         try
         {    state.handle.GetSslClientCertificate().LoadBySubject(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetClientCertSubjectAltNames()
          {
         IEnumerable<char> value = state.handle.GetSslClientCertificate().GetSubjectAltNameText();
         return (value as string);
          }
      
      public string GetClientCertThumbprint()
          {
         object value = state.handle.GetSslClientCertificate().GetThumbprintText();
         return (value as string);
          }
      
      public string GetClientCertIssuer()
          {
         object value = state.handle.GetSslClientCertificate().GetIssuerText();
         return (value as string);
          }
      
      public string GetClientCertKeyUsage()
          {
         IComparable value = state.handle.GetSslClientCertificate().GetKeyUsageText();
         return (value as string);
          }
      
      public void SetClientCertKeyUsage(string value)
          {
         try
         {    state.handle.GetSslClientCertificate().SetKeyUsageText(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public int GetClientCertKeyUsageFlags()
          {
         int value = state.handle.GetSslClientCertificate().GetKeyUsageFlags();
         return value;
          }
      
      public void SetClientCertKeyUsageFlags(int value)
          {
         try
         {    state.handle.GetSslClientCertificate().SetKeyUsageFlags(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetClientCertPrivateKeyName()
          {
         object value = state.handle.GetSslClientCertificate().GetPrivateKeyName();
         return (value as string);
          }
      
      /// <summary>
      /// The server-certificate accessors work on the record that GetPeerCertificate() returns. No method here
      /// replaces that record as a whole.
      /// </summary>
      public string GetServerCertValidFrom()
          {
         ICloneable value = state.handle.GetPeerCertificate().GetValidFromText();
         return (value as string);
          }
      
      public byte[] GetServerCertExportData()
          {
         object value = state.handle.GetPeerCertificate().GetExportData();
         return (value as byte[]);
          }
      
      public void SetServerCertData(byte[] data)
          {
         try
         {    state.handle.GetPeerCertificate().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 1006, 'ϣ') : null); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetServerCertData(byte[] data, int offset, int length)
          {
         try
         {    state.handle.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetServerCertData(string value)
          {
         try
         {    state.handle.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetServerCertValidTo()
          {
         IEquatable<string> value = state.handle.GetPeerCertificate().GetValidToText();
         return (value as string);
          }
      
      public string GetServerCertEnhancedKeyUsage()
          {
         ICloneable value = state.handle.GetPeerCertificate().GetEnhancedKeyUsage();
         return (value as string);
          }
      
      public void SetServerCertEnhancedKeyUsage(string value)
          {
         try
         {    state.handle.GetPeerCertificate().SetEnhancedKeyUsage(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetServerCertSshPublicKey()
          {
         ICloneable value = state.handle.GetPeerCertificate().GetSshPublicKey();
         return (value as string);
          }
      
      public string GetServerCertSerialNumber()
          {
         ICloneable value = state.handle.GetPeerCertificate().GetSerialNumber();
         return (value as string);
          }
      
      public string GetServerCertTextData()
          {
         object value = state.handle.GetPeerCertificate().GetTextData();
         return (value as string);
          }
      
      public bool GetServerCertHasPrivateKey()
          {
         bool value = state.handle.GetPeerCertificate().HasPrivateKey();
         return value;
          }
      
      public string GetServerCertKeyContainer()
          {
         IConvertible value = state.handle.GetPeerCertificate().GetKeyContainer();
         return (value as string);
          }
      
      public string GetServerCertCharData()
          {
         ICloneable value = state.handle.GetPeerCertificate().GetCharData();
         return (value as string);
          }
      
      public string GetServerCertKeyAlgorithm()
          {
         object value = state.handle.GetPeerCertificate().GetKeyAlgorithmName();
         return (value as string);
          }
      
      public void SetServerCertKeyAlgorithm(string value)
          {
         try
         {    state.handle.GetPeerCertificate().SetKeyAlgorithm(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public int GetCertStoreIndexThird()
          {
         int value = state.handle.GetPeerCertificate().GetVersion();
         return value;
          }
      
      public string GetHostNameList()
          {
         IEnumerable value = state.handle.GetPeerCertificate().GetFriendlyName();
         return (value as string);
          }
      
      public string GetServerCertSubjectSummary()
          {
         IEnumerable<char> value = state.handle.GetPeerCertificate().GetSubjectSummary();
         return (value as string);
          }
      
      public byte[] GetServerCertStore()
          {
         object value = state.handle.GetPeerCertificate().GetStoreBytes();
         return (value as byte[]);
          }
      
      public void SetServerCertStore(byte[] data)
          {
         try
         {    state.handle.GetPeerCertificate().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 701, 'ʰ') : null); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetServerCertStore(byte[] data, int offset, int length)
          {
         try
         {    state.handle.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void SetServerCertStore(string value)
          {
         try
         {    state.handle.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value)); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetServerCertStorePath()
          {
         object value = state.handle.GetPeerCertificate().GetDotNetLabelText();
         return (value as string);
          }
      
      public void SetServerCertStorePath(string value)
          {
         try
         {    state.handle.GetPeerCertificate().SetStorePath(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// The raw store-type index for the server certificate; it uses the same 0 to 17 table.
      /// </summary>
      public int GetServerCertStoreTypeIndex()
          {
         int value = state.handle.GetPeerCertificate().GetStoreType();
         return value;
          }
      
      /// <summary>
      /// Server-certificate copy of the store-type table. Keep it identical to the other two.
      /// </summary>
      public string GetCertStoreTypeThird()
          {
         int index;
         object name;
         try
         {
            index = GetServerCertStoreTypeIndex();
            switch(index)
            {
               case 0:
               name = "USER";
               break;
               case 1:
               name = "MACHINE";
               break;
               case 2:
               name = "PFXFILE";
               break;
               case 3:
               name = "PFXBLOB";
               break;
               case 4:
               name = "JKSFILE";
               break;
               case 5:
               name = "JKSBLOB";
               break;
               case 6:
               name = "PEMKEY_FILE";
               break;
               case 7:
               name = "PEMKEY_BLOB";
               break;
               case 8:
               name = "PUBLIC_KEY_FILE";
               break;
               case 9:
               name = "PUBLIC_KEY_BLOB";
               break;
               case 10:
               name = "SSHPUBLIC_KEY_BLOB";
               break;
               case 11:
               name = "P7BFILE";
               break;
               case 12:
               name = "P7BBLOB";
               break;
               case 13:
               name = "SSHPUBLIC_KEY_FILE";
               break;
               case 14:
               name = "PPKFILE";
               break;
               case 15:
               name = "PPKBLOB";
               break;
               case 16:
               name = "XMLFILE";
               break;
               case 17:
               name = "XMLBLOB";
               break;
               default:
               throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", index, 
                  "' is invalid.", 567, 599));
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
         return (string)(name);
          }
      
      public void SetCertStoreIndexThird(int value)
          {
         try
         {    state.handle.GetPeerCertificate().SetStoreType(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Server-certificate counterpart of SetCertStoreType, with the same 18 accepted names.
      /// </summary>
      public void SetCertStoreTypeThird(string value)
          {
         try
         {
            if((value != null)){
               string parsed =  EnumParser.I<string>(value, 174, 167);
               if(parsed != null){
                  if((parsed == "USER")){
                     SetCertStoreIndexThird(0);
                  }
                  else{
                     if((parsed == "MACHINE")){
                        SetCertStoreIndexThird(1);
                     }
                     else{
                        if((parsed == "PFXFILE")){
                           SetCertStoreIndexThird(2);
                        }
                        else{
                           if((parsed == "PFXBLOB")){
                              SetCertStoreIndexThird(3);
                           }
                           else{
                              if((parsed == "JKSFILE")){
                                 SetCertStoreIndexThird(4);
                              }
                              else{
                                 if((parsed == "JKSBLOB")){
                                    SetCertStoreIndexThird(5);
                                 }
                                 else{
                                    if((parsed == "PEMKEY_FILE")){
                                       SetCertStoreIndexThird(6);
                                    }
                                    else{
                                       if((parsed == "PEMKEY_BLOB")){
                                          SetCertStoreIndexThird(7);
                                       }
                                       else{
                                          if((parsed == "PUBLIC_KEY_FILE")){
                                             SetCertStoreIndexThird(8);
                                          }
                                          else{
                                             if((parsed == "PUBLIC_KEY_BLOB")){
                                                SetCertStoreIndexThird(9);
                                             }
                                             else{
                                                if((parsed == "SSHPUBLIC_KEY_BLOB")){
                                                   SetCertStoreIndexThird(10);
                                                }
                                                else{
                                                   if((parsed == "P7BFILE")){
                                                      SetCertStoreIndexThird(11);
                                                   }
                                                   else{
                                                      if((parsed == "P7BBLOB")){
                                                         SetCertStoreIndexThird(12);
                                                      }
                                                      else{
                                                         if((parsed == "SSHPUBLIC_KEY_FILE")){
                                                            SetCertStoreIndexThird(13);
                                                         }
                                                         else{
                                                            if((parsed == "PPKFILE")){
                                                               SetCertStoreIndexThird(14);
                                                            }
                                                            else{
                                                               if((parsed == "PPKBLOB")){
                                                                  SetCertStoreIndexThird(15);
                                                               }
                                                               else{
                                                                  if((parsed == "XMLFILE")){
                                                                     SetCertStoreIndexThird(16);
                                                                  }
                                                                  else{
                                                                     if((parsed == "XMLBLOB")){
                                                                        SetCertStoreIndexThird(17);
                                                                     }
                                                                     else{
                                                                        throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", 
                                                                           value, "' is invalid.", '\u0006', '\r'));
                                                                     }
                                                                  }
                                                               }
                                                            }
                                                         }
                                                      }
                                                   }
                                                }
                                             }
                                          }
                                       }
                                    }
                                 }
                              }
                           }
                        }
                     }
                  }
               }
               else{
                  throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 
                     '\u0006', '\r'));
               }
            }
            else{
               throw new ConnectionException("The Enum string value can\'t be null.");
            }
         }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetServerCertSubject()
          {
         IComparable value = state.handle.GetPeerCertificate().GetSubjectName();
         return (value as string);
          }
      
      public void SetServerCertSubject(string value)
          {
         try
         {    state.handle.GetPeerCertificate().LoadBySubject(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetServerCertSubjectAltNames()
          {
         IComparable<string> value = state.handle.GetPeerCertificate().GetSubjectAltNameText();
         return (value as string);
          }
      
      public string GetServerCertThumbprint()
          {
         IConvertible value = state.handle.GetPeerCertificate().GetThumbprintText();
         return (value as string);
          }
      
      public string GetServerCertIssuer()
          {
         IComparable<string> value = state.handle.GetPeerCertificate().GetIssuerText();
         return (value as string);
          }
      
      public string GetServerCertKeyUsage()
          {
         IEnumerable value = state.handle.GetPeerCertificate().GetKeyUsageText();
         return (value as string);
          }
      
      public void SetServerCertKeyUsage(string value)
          {
         try
         {    state.handle.GetPeerCertificate().SetKeyUsageText(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public int GetServerCertKeyUsageFlags()
          {
         int value = state.handle.GetPeerCertificate().GetKeyUsageFlags();
         return value;
          }
      
      public void SetServerCertKeyUsageFlags(int value)
          {
         try
         {    state.handle.GetPeerCertificate().SetKeyUsageFlags(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetServerCertPrivateKeyName()
          {
         object value = state.handle.GetPeerCertificate().GetPrivateKeyName();
         return (value as string);
          }
      
      public string GetStartDate()
          {
         IEquatable<string> value = state.handle.GetDtStart();
         return (value as string);
          }
      
      public void SetStartDate(string value)
          {
         try
         {    state.handle.SetStartDate(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetStatus()
          {
         IComparable value = state.handle.GetStatus();
         return (value as string);
          }
      
      public void SetStatus(string value)
          {
         try
         {    state.handle.SetStatus(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetEntityTag()
          {
         IEquatable<string> value = state.handle.GetStatusLine();
         return (value as string);
          }
      
      public string GetSummary()
          {
         ICloneable value = state.handle.GetSummary();
         return (value as string);
          }
      
      public void SetSummary(string value)
          {
         try
         {    state.handle.SetSummary(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Reads the value that SetTimeoutValue sets. The constructor starts it at 60.
      /// </summary>
      public int GetRequestTimeout()
          {
         int value = state.handle.GetTimeoutSetting();
         return value;
          }
      
      public void SetRequestTimeout(int value)
          {
         try
         {    state.handle.SetTimeoutSetting(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetTimestamp()
          {
         object value = state.handle.GetDtStamp();
         return (value as string);
          }
      
      public void SetTimestamp(string value)
          {
         try
         {    state.handle.PatchProperties(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Replaces the time-zone component with a fresh TimeZoneComponent. All TimeZone* values read
      /// through U() afterwards come from the new component.
      /// </summary>
      public void ResetTimeZone()
          {
         try
         {    state.handle.SetTimeZone(new TimeZoneComponent()); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetTimeZoneDaylightName()
          {
         IEnumerable value = state.handle.U().GetDaylightName();
         return (value as string);
          }
      
      public void SetTimeZoneDaylightName(string value)
          {
         try
         {    state.handle.U().SetDaylightName(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetTimeZoneDaylightOffsetFrom()
          {
         IComparable<string> value = state.handle.U().GetDaylightOffsetFrom();
         return (value as string);
          }
      
      public void SetTimeZoneDaylightOffsetFrom(string value)
          {
         try
         {    state.handle.U().SetDaylightOffsetFrom(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetTimeZoneDaylightOffsetTo()
          {
         IEnumerable value = state.handle.U().GetDaylightOffsetTo();
         return (value as string);
          }
      
      public void SetTimeZoneDaylightOffsetTo(string value)
          {
         try
         {    state.handle.U().SetDaylightOffsetTo(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetTimeZoneDaylightRule()
          {
         IComparable<string> value = state.handle.U().GetDaylightRule();
         return (value as string);
          }
      
      public void SetTimeZoneDaylightRule(string value)
          {
         try
         {    state.handle.U().SetDaylightRule(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetTimeZoneDaylightStart()
          {
         ICloneable value = state.handle.U().GetDaylightStart();
         return (value as string);
          }
      
      public void SetTimeZoneDaylightStart(string value)
          {
         try
         {    state.handle.U().SetDaylightStart(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetTimeZoneLastModified()
          {
         IEnumerable value = state.handle.U().GetLastModified();
         return (value as string);
          }
      
      public void SetTimeZoneLastModified(string value)
          {
         try
         {    state.handle.U().SetLastModified(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetTimeZoneStandardName()
          {
         IConvertible value = state.handle.U().GetStandardName();
         return (value as string);
          }
      
      public void SetTimeZoneStandardName(string value)
          {
         try
         {    state.handle.U().SetStandardName(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetTimeZoneStandardOffsetFrom()
          {
         IComparable<string> value = state.handle.U().GetStandardOffsetFrom();
         return (value as string);
          }
      
      public void SetTimeZoneStandardOffsetFrom(string value)
          {
         try
         {    state.handle.U().SetStandardOffsetFrom(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetTimeZoneStandardOffsetTo()
          {
         IEquatable<string> value = state.handle.U().GetStandardOffsetTo();
         return (value as string);
          }
      
      public void SetTimeZoneStandardOffsetTo(string value)
          {
         try
         {    state.handle.U().SetStandardOffsetTo(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetTimeZoneStandardRule()
          {
         IComparable<string> value = state.handle.U().GetStandardRule();
         return (value as string);
          }
      
      public void SetTimeZoneStandardRule(string value)
          {
         try
         {    state.handle.U().SetStandardRule(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetTimeZoneStandardStart()
          {
         IConvertible value = state.handle.U().GetStandardStart();
         return (value as string);
          }
      
      public void SetTimeZoneStandardStart(string value)
          {
         try
         {    state.handle.U().SetStandardStart(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetTimeZoneId()
          {
         IEquatable<string> value = state.handle.U().GetTimeZoneId();
         return (value as string);
          }
      
      public void SetTimeZoneId(string value)
          {
         try
         {    state.handle.U().SetTimeZoneId(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetTimeZoneUrl()
          {
         IEnumerable<char> value = state.handle.U().GetUrl();
         return (value as string);
          }
      
      public void SetTimeZoneUrl(string value)
          {
         try
         {    state.handle.U().SetUrl(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetTransparency()
          {
         object value = state.handle.GetTransparency();
         return (value as string);
          }
      
      public void SetTransparency(string value)
          {
         try
         {    state.handle.Lock(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetUid()
          {
         IComparable<string> value = state.handle.GetUid();
         return (value as string);
          }
      
      public void SetUid(string value)
          {
         try
         {    state.handle.SetUid(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public string GetUrl()
          {
         IConvertible value = state.handle.GetUrlValue();
         return (value as string);
          }
      
      public string GetUser()
          {
         object value = ((DavConnection)state.handle).GetSourcePath();
         return (value as string);
          }
      
      public void SetUser(string value)
          {
         try
         {    state.handle.SetSourcePath(value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void AddCookie(string name, string value)
          {
         try
         {    state.handle.h(name, value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void AddCustomProperty(string name, string value)
          {
         try
         {    state.handle.AddCustomProperty(name, value); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Passes a configuration string to the handle and returns its answer. The result is null if
      /// the answer is not a string.
      /// </summary>
      public string Config(string setting)
          {
         try
         {    return (state.handle.b(setting) as string); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void CopyCalendarEvent(string source, string destination)
          {
         try
         {    state.handle.y(source, destination); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void CreateCalendar(string url)
          {
         try
         {    state.handle.CreateCalendar(url); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void DeleteCalendarEvent(string url)
          {
         try
         {    state.handle.PutCalendarBody(url); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Asks the handle to process pending work. Events raised meanwhile arrive through the
      /// Notify/On methods.
      /// </summary>
      public void DoEvents()
          {
         try
         {    state.handle.ProcessEvents(); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Returns the handle's calendar text, or null if what it returns is not a string.
      /// </summary>
      public string ExportIcs()
          {
         try
         {    return (state.handle.ExportCalendar() as string); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void GetCalendarEvent(string url)
          {
         try
         {    state.handle.sY(url); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void GetCalendarOptions(string url)
          {
         try
         {    state.handle.RequestOptions(url); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void GetCalendarReport(string url)
          {
         try
         {    state.handle.QueryCalendar(url); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void GetFreeBusyReport(string url)
          {
         try
         {    state.handle.QueryFreeBusy(url); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void ImportIcs(string data)
          {
         try
         {    state.handle.SetCalendarText(data); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Calls Interrupt on the handle; a ConnectionException from it is wrapped like the others.
      /// </summary>
      public void Interrupt()
          {
         try
         {    state.handle.Interrupt(); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void LockCalendar(string url)
          {
         try
         {    state.handle.ImportCalendarBody(url); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void MoveCalendarEvent(string source, string destination)
          {
         try
         {    state.handle.n(source, destination); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void PutCalendarEvent(string url)
          {
         try
         {    state.handle.GetPropertyValue(url); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Resets the handle itself. This is broader than the single-area Reset* methods above.
      /// </summary>
      public void ResetAll()
          {
         try
         {    state.handle.Reset(); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      public void UnlockCalendar(string url)
          {
         try
         {    state.handle.ImportCalendarXml(url); }
         catch (ConnectionException ex)
         {
            ConnectionException error = ex;
            throw new MelmeTroException(error);
         }
          }
      
      /// <summary>
      /// Each Notify/On method forwards one handle callback to the listener, or drops it when no
      /// listener is set. A listener swapped in through SetEventSink takes effect from the next
      /// callback.
      /// </summary>
      public virtual void NotifyItemChanged(int code, string text)
          {
         if((eventSink != null)){
            eventSink.OnMessage(code, text);
         }
          }
      
      public virtual void NotifyRecordChanged(string name, int code, string text)
          {
         if((eventSink != null)){
            eventSink.OnRecord(name, code, text);
         }
          }
      
      public virtual void NotifyValueChanged(int code, string text)
          {
         if((eventSink != null)){
            eventSink.OnError(code, text);
         }
          }
      
      public virtual void NotifyStatusChanged(int code)
          {
         if((eventSink != null)){
            eventSink.OnCount(code);
         }
          }
      
      public virtual void NotifyNameChanged(int code, string text)
          {
         if((eventSink != null)){
            eventSink.OnWarning(code, text);
         }
          }
      
      public virtual void NotifyFullChange(string first, string second, string third, string fourth)
          {
         if((eventSink != null)){
            eventSink.OnDetail(first, second, third, fourth);
         }
          }
      
      public virtual void NotifyTextChanged(string name, string text)
          {
         if((eventSink != null)){
            eventSink.OnAttribute(name, text);
         }
          }
      
      public virtual void NotifyPairChanged(string name, string value)
          {
         if((eventSink != null)){
            eventSink.OnPair(name, value);
         }
          }
      
      public virtual void NotifyFlagsChanged(string text, bool[] flags)
          {
         if((eventSink != null)){
            eventSink.OnFlags(text, flags);
         }
          }
      
      public virtual void NotifyEventCreated(string first, string second, string third, string fourth, string fifth, bool flag)
          {
         if((eventSink != null)){
            eventSink.OnColumnDefinition(first, second, third, fourth, fifth, flag);
         }
          }
      
      /// <summary>
      /// The data array and the flags array are passed on as they arrive. A listener that changes
      /// them changes the caller's arrays.
      /// </summary>
      public virtual void OnBlobReceived(byte[] data, string first, string second, string third, bool[] flags)
          {
         if((eventSink != null)){
            eventSink.OnBlob(data, first, second, third, flags);
         }
          }
      
      public virtual void OnNoticeReceived(string text)
          {
         if((eventSink != null)){
            eventSink.OnTableName(text);
         }
          }
      
      public virtual void NotifyCountChanged(int count)
          {
         if((eventSink != null)){
            eventSink.OnResultCount(count);
         }
          }
      
      public virtual void NotifyLinkChanged(string name, int code, string text)
          {
         if((eventSink != null)){
            eventSink.OnField(name, code, text);
         }
          }
      
      /// <summary>
      /// position is a long while length is an int. The listener receives both exactly as the
      /// handle reported them.
      /// </summary>
      public virtual void NotifyDataChanged(int code, long position, int length, byte[] data)
          {
         if((eventSink != null)){
            eventSink.OnChunk(code, position, length, data);
         }
          }

   	void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
   	{
   		OnBlobReceived(certificate, subject, issuer, status, accept);
   	}

   	void IClientSession.uN(string message)
   	{
   		OnNoticeReceived(message);
   	}
   }
	#endregion MelmeTroClient5
}
