/*
 * Reads entries from a Windows event log on one or more computers through WMI and hands each
 * matching entry to the caller as one output item. Info returns a fixed description of the
 * accepted inputs and produced outputs, and Exec does the work. Exec validates every input before
 * any connection is made, so a bad log name, date or date order fails before any server is
 * contacted. It then builds one WQL query on Win32_NTLogEvent per server, filtered by log, event
 * type and a date window. The returned rows are checked again for log, event id and severity
 * before each one is written to the context and pushed.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Management;
using System.Text.RegularExpressions;

using MelmeTro;

namespace MelmeTro.SysOps {

    /// <summary>
    /// Implements RSBOperation on top of SystemOperation, which supplies GetWhoAmI, GetServerList
    /// and GetValue used by Exec.
    /// </summary>
    public class ReadEventLog : SystemOperation,  RSBOperation {

        

        /**
         * RSBOperation.Info() method.  Provides information about this operation
         * @return the RSB Information block for this operation
         */
        public String Info () {
    // Declares each input with its default and each output field that Exec sets before every
    // PushItem call.
    String strInfo = @"
        <rsb:info desc='Extracts messages from event logs on the specified computer(s)'><ns prefix=sys name=http://ns.example/ns?SysOps/v1/><input name=computer desc='Servers to query. Leave empty for this computer, otherwise separate names with spaces.  Use double-quotes for names with embedded spaces. Enter * for all servers.' default=''/>
                                         <output name=computer desc='The name of the computer from which this data was extracted.'/>
        <input name=log desc='Indicate which log(s) to dump by entering any combination of these codes: sys(System), sec(Security), app(Application), separated by spaces.' values='APPLICATION,SYSTEM,SECURITY' default='SYSTEM'/>
        <input name=sev desc='Limit the retrieval to specific severity levels by entering any combination of the codes: i(nfo), e(rror), w(arning), s(uccess audit), or f(ailure audit)' default='i'/>
        <input name=datefrom desc='(YYYYMMDD) If set, no log records before this date will be retrieved. Default is today.' default=''/>
        <input name=dateto desc='(YYYYMMDD) If set, no log records after this date will be retrieved. Default is today.' default=''/>
        <input name=id desc='Limit the retrieval to specific events by entering any number of numeric EventId codes separated by spaces.' default=''/>
        <output name=log desc='The event log from which this entry was extracted'/>
        <output name=src desc='The source of the current message'/>
        <output name=sev desc='The severity level of this message'/>
        <output name=date desc='The date/time the message was created'/>
        <output name=id desc='The message's associated EventID'/>
        <output name=msg desc='The text of the message'/>
        </rsb:info>";

    return strInfo;

} // Info


		/**
         * RSBOperation.Exec() method.  This SysOp extracts messages
         * from the Windows Event Logs of the requested computers
         * @param ctx RSBContext object for this request
         */
        public void Exec  (RSBContext ctx) {
String computer = ctx.GetInput( "computer" );
// Computer and id are not trimmed here, while the log name is trimmed and upper-cased so that the
// switch below matches regardless of case.
String logIn = ctx.GetInput( "log" ).Trim() ;
        String logs = logIn.ToUpper(CultureInfo.InvariantCulture);
        String severityIn = ctx.GetInput( "sev" ).ToLower(CultureInfo.InvariantCulture);
        String severity = severityIn.Trim() ;
        String startDateIn = ctx.GetInput( "datefrom" ).Trim() ;
        String endDateIn = ctx.GetInput( "dateto" ).Trim() ;
        String idIn = ctx.GetInput( "id" );

        // Set up some temporary variables
        String who = "";

        // Check the requested logs
        string log = "";
        // Only an exact full name (APPLICATION, SECURITY or SYSTEM, in any case) selects a log. A
        // list of several names, a short code or an empty value leaves log empty and is rejected
        // just below, so exactly one log is queried per call.
        switch (logs) {
            case "APPLICATION":
                log = "Application";
                break;
            case "SECURITY":
                log = "Security";
                break;
            case "SYSTEM":
                log = "System";
                break;
            }
        if (log.Length <= 0) throw new RSBException("evt01", "No valid log file request fount");
        
        // An empty FROM or TO defaults to the current moment, so with neither given the window is
        // the current day.
        DateTime startDate = DateTime.Now;
        if (startDateIn.Trim().Length > 0) {
            try  {
                // The input must be exactly eight digits in yyyyMMdd order. Any parse failure is
                // reported as evt02, and the original exception is dropped.
                startDate = DateTime.ParseExact(startDateIn, "yyyyMMdd", null);
            }
            catch  (Exception e) {
                throw new RSBException("evt02", "Invalid FROM date [" + startDateIn + "].  Required format is YYYYMMDD");
            }
        }
        DateTime endDate = DateTime.Now;
        if (endDateIn.Trim().Length > 0) {
            try  {
                endDate = DateTime.ParseExact(endDateIn, "yyyyMMdd", null);
            }
            catch  (Exception e) {
                throw new RSBException("evt03", "Invalid TO date [" + endDateIn + "].  Required format is YYYYMMDD");
            }
        }
        // Only the date parts are compared, so a FROM and TO on the same day always pass even
        // though both defaults carry a time of day.
        if  (startDate.Date > endDate.Date) {
            throw new RSBException("evt04", "FROM date is greater than TO date [" + startDateIn + " > " + endDateIn + "]");
        }

        // Do we have any specific Ids?
        ArrayList idNums = new ArrayList();
        if (idIn.Trim().Length > 0) {
            // Every run of digits becomes an id, kept as a string so it can be compared with
            // EventCode text. For example, "101, 7036x" yields "101" and "7036".
            MatchCollection mc = Regex.Matches(idIn,"[0123456789]+");
            foreach (Match m in mc) {
                idNums.Add(m.Value);
            }
        }

        who = GetWhoAmI();
        // A request naming this machine is blanked, so it is treated the same as an empty request
        // and queried locally.
        if  ( computer.ToUpper(CultureInfo.InvariantCulture) == who.ToUpper(CultureInfo.InvariantCulture) ) {
            computer = "";
        }

        // Generate the list of servers to query - local or remote

        ArrayList serverList = GetServerList(computer, who);
        // Taken once before the server loop, so every pushed item carries the same extract time.
        DateTime rRegged = DateTime.Now;

        // Loop thru all the servers requested by the caller
        foreach ( String member in serverList ){
            String serverName = (String)member;

            // Calculate the server name from the input
            if (serverName.Length < 1) {
                // "." is the WMI name for the local machine, giving the scope \\.\root\cimv2.
                serverName = ".";
            }

            // Calculate connection options
            ConnectionOptions myConnectionOptions = new ConnectionOptions();
            ManagementObjectSearcher My_objecttosearchwith;
            ManagementObjectCollection My_Results;
            try  {
                    // Generate the WMI query
                    ManagementScope My_Scope = new ManagementScope("\\\\"+serverName+"\\root\\cimv2");
                    // Setting the Connection options of the Scope if want to specify the User
                    // and Password and Authority of the connection
                    My_Scope.Options = myConnectionOptions;
                    // A connection failure is caught below and rethrown as sysEventLog. This ends
                    // Exec, so any servers later in the list are not queried.
                    My_Scope.Connect();
                    String wmiQuery = "Select * from Win32_NTLogEvent where Logfile='" + log + "'";
                    Boolean conditionFlag = false;
                    // Each severity letter adds one EventType test: e=1, w=2, i=3, s=4, f=5. The
                    // tests are joined with "or" and wrapped in one pair of parentheses, so "ew"
                    // gives a clause of the form (EventType='1' or EventType='2'). If none of
                    // these letters is present, no type clause is added.
                    if (severity.IndexOf("e") >= 0) {
                        wmiQuery += "and (EventType='1'";
                        conditionFlag = true;
                    }
                    if (severity.IndexOf("w") >= 0) {
                        if (conditionFlag) {
                            wmiQuery += " or ";
                        }
                        else {
                            wmiQuery += " and (";
                        }
                        wmiQuery += "EventType='2'";
                        conditionFlag = true;
                    }
                    if (severity.IndexOf("i") >= 0) {
                        if (conditionFlag) {
                            wmiQuery += " or ";
                        }
                        else {
                            wmiQuery += " and (";
                        }
                        wmiQuery += "EventType='3'";
                        conditionFlag = true;
                    }
                    if (severity.IndexOf("s") >= 0) {
                        if (conditionFlag) {
                            wmiQuery += " or ";
                        }
                        else {
                            wmiQuery += " and (";
                        }
                        wmiQuery += "EventType='4'";
                        conditionFlag = true;
                    }
                    if (severity.IndexOf("f") >= 0) {
                        if (conditionFlag) {
                            wmiQuery += " or ";
                        }
                        else {
                            wmiQuery += " and (";
                        }
                        wmiQuery += "EventType='5'";
                        conditionFlag = true;
                    }
                    if  (conditionFlag) {
                        wmiQuery += ")";
                    }
                    // The window is widened by one day on each side. A FROM of day D gives a lower
                    // bound of D-1, and a TO of day E gives an upper bound of E+1, each written as
                    // yyyyMMdd. The rows returned are not compared with the dates again below.
                    wmiQuery += " and TimeGenerated > '" + startDate.AddDays(-1.0).ToString("yyyyMMdd") + "'";
                    wmiQuery += " and TimeGenerated < '" + endDate.AddDays(1.0).ToString("yyyyMMdd") + "'";
                    ObjectQuery My_Objectquery = new ObjectQuery(wmiQuery);
                    My_objecttosearchwith = new ManagementObjectSearcher(My_Scope, My_Objectquery);
                    My_Results = My_objecttosearchwith.Get();
                }
                catch  ( Exception e ) {
                    // The full exception text, including its stack trace, becomes the error
                    // message.
                    throw new RSBException("sysEventLog",e.ToString());
                }
                if  ( My_Results != null ) {
                    foreach (ManagementObject Mo in My_Results) {
                        // Check for matching logfile
                        if (log.IndexOf(Mo["Logfile"].ToString()) >= 0) {
                            // Check for limit to only certain IDs
                            if (idNums.Count > 0) {
                                // With ids given, EventCode must equal one of them as text. "0101"
                                // would not match an event code of 101.
                                if (!idNums.Contains(Mo["EventCode"].ToString())) continue;
                            }
                            // Check for limit to only certain severity levels
                            if (severity.Length > 0) {
                                // Severity is rechecked client side by taking the first letter of
                                // the last word of the Type text in lower case and looking it up in the sev codes,
                                // so an entry passes only when that letter is one of the codes
                                // given.
                                if (severity.IndexOf(Mo["Type"].ToString().Trim().Substring(Mo["Type"].ToString().Trim().LastIndexOf(' ') + 1, 1).ToLower()) < 0) continue;
                            }
                            // Process this record
                            DateTime logRecordDate = DateTime.ParseExact(Mo["TimeGenerated"].ToString().Substring(0,14),"yyyyMMddHHmmss",null);
                            // Push API data:
                            computer = member.ToString();
                            // For an entry read from the local machine, the output shows this
                            // machine's name rather than an empty string.
                            if  (computer.Length < 1) {
                                computer = who;
                            }
                            // Values set here apply to the PushItem call below, and the next
                            // event's values replace them.
                            ctx.SetOutput("computer",computer);
                            ctx.SetOutput("log",GetValue(Mo["Logfile"]));
                            ctx.SetOutput("src",GetValue(Mo["SourceName"]));
                            ctx.SetOutput("sev",GetValue(Mo["Type"]));
                            // TimeGenerated is a WMI datetime string whose first 14 characters are
                            // yyyyMMddHHmmss. It is reparsed here and reformatted with separators,
                            // and the UTC offset after those 14 characters is ignored.
                            ctx.SetOutput("date",logRecordDate.ToString("yyyy-MM-dd HH:mm:ss"));
                            ctx.SetOutput("id",GetValue(Mo["EventCode"]));
                            ctx.SetOutput("msg",GetValue(Mo["Message"]));
                            // Each matching event becomes one pushed item titled with the shared
                            // extract time.
                            ctx.PushItem("Event log extract generated on " + rRegged.ToString("yyyy-MM-dd HH:mm:ss"), null);
                            } // If logfile match

                        } // Foreach mo (processing
                    } // If mo results are not null
                // The searcher is disposed once that server's results have been read, before the
                // next server is queried.
                My_objecttosearchwith.Dispose();
            } // Foreach serverList item
        } // Exec



    } // MelmeTro.SysOps.ReadEventLog class
} // MelmeTro.SysOps namespace
