/*
 * Turns a restrict element into an access check that runs before a script or a block of it. The
 * constructor reads the element's attributes into formatters and decides whether it guards the
 * whole file or only its children. At run time, ApplyRestrictions calls Authenticate and then runs
 * either the children or an attached else block. Authenticate first matches local user, role and
 * token lists, and only then asks the authorize and authenticate operations, sending a 401 reply
 * when all checks fail. CompileBlock and CompileRoot write the same check as code, one method for
 * each level.
 */
using MelmeTro;

namespace EltaFen {
	internal sealed class RestrictBlock : ExecutableNode, IExecutable {
		public const int FileLevel = 0;
		public const int BlockLevel = 1;
		/// <summary>
		/// False only when the visibility attribute equals "local", compared without regard to
		/// case; every other value keeps it true.
		/// </summary>
		public bool IsGlobal;
		/// <summary>
		/// FileLevel guards the whole script and is compiled through CompileBlock; BlockLevel wraps
		/// child nodes and is run by ApplyRestrictions or compiled through CompileRoot.
		/// </summary>
		public int Level;
		/// <summary>
		/// Set only by AttachElse; stays null when no else element follows, so a denied block then
		/// runs nothing.
		/// </summary>
		private ExecutableNode elseBlock;
		private Formatter roleFormatter;
		private Formatter authTokenFormatter;
		private ObjectList roles;
		private ObjectList authTokens;
		private string path;
		/// <summary>
		/// In this file, state.A holds the user formatter, state.F the evaluated user list, state.L
		/// the source node, and state.V and state.W the last error message and error code returned
		/// by an operation.
		/// </summary>
		private SocketConnection.SocketContext state;

		public RestrictBlock(ConfigNode node) {
			this.IsGlobal = true;
			this.Level = FileLevel;
			this.roleFormatter = null;
			this.state.A = null;
			this.authTokenFormatter = null;
			this.state.F = new ObjectList();
			this.roles = new ObjectList();
			this.authTokens = new ObjectList();
			this.state.V = "";
			this.state.W = "";
			this.path = null;
			this.state.L = node;
			// The node's source path is kept so Authenticate can report which script is being
			// guarded.
			this.path = this.state.L.source.ana;
			this.elseBlock = null;
			ObjectList children = (ObjectList)this.state.L.ListChildren();
			// Any child node makes this a block restriction; a childless element stays at file
			// level.
			if (children != null && children.t() > 0) {
				this.Level = BlockLevel;
			}
			if (this.Level == FileLevel) {
				ProcessorFactory.CreateProcessor(node.GetParent());
				// A file-level restriction is only accepted when its parent's tag is a
				// TemplateResult, which means it sits at the top of the script; anything else
				// throws here.
				if (!(node.GetParent().tag is TemplateResult)) {
					throw new LocatedRsbException("rsb:restrict", "rsb:restrict can only appear at the top of the script.", node);
				}
			}
			ListCursor cursor = (ListCursor)node.bindings.i();
			while (cursor.HasNext()) {
				Cookie attribute = (Cookie)cursor.Next();
				string name = attribute.GetName();
				string value = attribute.GetValue();
				// The name is lowercased and checked only as a prefix, so any attribute whose name
				// starts with "user" sets the user formatter; the other names must match exactly,
				// ignoring case.
				if (CertificateCodec2.StartsWithText<string, string>(ObjectStack.ToLowerText<string>(name, 842, 887), "user", 912, 926)) {
					this.state.A = new Formatter(value, this.state.L);
				} else if (ByteConverter.EqualsIgnoreCase(name, "role")) {
					this.roleFormatter = new Formatter(value, this.state.L);
				} else if (ByteConverter.EqualsIgnoreCase(name, "authtoken")) {
					this.authTokenFormatter = new Formatter(value, this.state.L);
				} else if (ByteConverter.EqualsIgnoreCase(name, "visibility")) {
					this.IsGlobal = !ByteConverter.EqualsIgnoreCase(value, "local");
				} else {
					// Unknown attribute names fail construction instead of being ignored.
					throw new LocatedRsbException("rsb:restrict", AttributeEncoder.JoinText<string, string, string>("Unknown attribute ", name, ".", '[', 13), node);
				}
			}
		}

		/// <summary>
		/// Has no effect at FileLevel, where the check is emitted by CompileBlock instead. A child
		/// node whose tag is null is skipped.
		/// </summary>
		public void ApplyRestrictions(BusContext context) {
			if (this.Level == BlockLevel) {
				if (Authenticate(context)) {
					ObjectList children = (ObjectList)this.state.L.ListChildren();
					ListCursor cursor = (ListCursor)children.i();
					while (cursor.HasNext()) {
						ExecutableNode child = (ExecutableNode)((ConfigNode)cursor.Next()).tag;
						if (child != null) {
							child.qI(context);
						}
					}
				} else if (this.elseBlock != null) {
					this.elseBlock.qI(context);
				}
			}
		}

		/// <summary>
		/// Each formatter is evaluated again on every call, so the lists follow the current
		/// context. A user-list match wins first, then a role held by the session, then an equal
		/// token; only when all three fail are the operations called.
		/// </summary>
		public bool Authenticate(BusContext context) {
			bool allowed = false;
			if (this.state.A != null) {
				this.state.F = ValueConverter.di(this.state.A.EvaluateRuntime(context), ",") as ObjectList;
			}
			if (this.roleFormatter != null) {
				this.roles = ValueConverter.di(this.roleFormatter.EvaluateRuntime(context), ",");
			}
			if (this.authTokenFormatter != null) {
				this.authTokens = ValueConverter.di(this.authTokenFormatter.EvaluateRuntime(context), ",");
			}
			Session session = SessionHost.W() as Session;
			string user = null;
			string authToken = null;
			bool tokenFromUrl = false;
			if (session != null) {
				user = session.qM();
				// Token lookup order: two session values, then the value keyed "@" plus the token
				// name, then an "@" segment in the URL, and finally the context options.
				authToken = session.qD().Ty(AuthKeys.EvdefenAuthToken);
				if (authToken == null) {
					authToken = session.qD().Ty(AuthKeys.RssBusAuthToken);
				}
				if (authToken == null) {
					authToken = session.qD().Tq(EventDispatcher.JoinPair<string, string>("@", AuthKeys.AuthToken, 935, 995));
					// tokenFromUrl is set when that key text appears at an index above zero in
					// qF's text; the flag is later sent to the authenticate operation as text.
					tokenFromUrl = ConnectionOptions.IndexOfText<string, string>(session.qD().qF(), EventDispatcher.JoinPair<string, string>("@", AuthKeys.AuthToken, 411, 479), 409, 400) > 0;
				}
				if (authToken == null) {
					// A URL segment such as "@alice" is taken as the token here and marked as
					// coming from the URL.
					authToken = ExtractUserName(session);
					if (authToken != null) {
						tokenFromUrl = true;
					}
				}
			}
			if (authToken == null) {
				authToken = context.Options.boe;
			}
			if (this.state.F != null && user != null) {
				for (int i = 0; i < this.state.F.t(); i++) {
					if (ByteConverter.EqualsIgnoreCase(user, (string)this.state.F.v(i))) {
						allowed = true;
						break;
					}
				}
			}
			// user can only be non-null here when a session was found, so the call to session.qO
			// always has a session.
			if (this.roles != null && !allowed && user != null) {
				for (int i = 0; i < this.roles.t(); i++) {
					if (session.qO((string)this.roles.v(i))) {
						allowed = true;
						break;
					}
				}
			}
			if (this.authTokens != null && !allowed && authToken != null) {
				for (int i = 0; i < this.authTokens.t(); i++) {
					if (S3FileService.S3Location.StringEquals<string, string>(authToken, (string)this.authTokens.v(i), 34, 88)) {
						allowed = true;
						break;
					}
				}
			}
			if (!allowed) {
				// The operations run in a child context that shares the caller's options but takes
				// the current responder from the stack.
				BusContext child = context.CreateChild(context.PopResponder(), context.Source, context.Scope);
				child.Options = context.Options;
				RSBContext operationContext = new OperationContext(child);
				string script = ValueConverter.bA(this.path);
				string root = ValueConverter.bA(context.Options.C);
				// The root only has to appear somewhere in the script path and be shorter than it.
				// For example, script "/site/api/a.rsb" and root "/site" give the substring from
				// index 5, "/api/a.rsb".
				if (ConnectionOptions.IndexOfText<string, string>(script, root, 527, 518) != -1 && ConnectionBase.MeasureLength<string>(root, 394, 'ƞ') < ConnectionBase.MeasureLength<string>(script, 1005, 'Ϲ')) {
					script = ByteConverter.SubstringFrom(script, ConnectionBase.MeasureLength<string>(root, 633, 'ɭ'));
				}
				RSBItem input = operationContext.CreateItem();
				input.SetAttr(AuthKeys.User, user);
				input.SetAttr(AuthKeys.Roles, "");
				if (session != null) {
					input.SetAttr(AuthKeys.Method, session.qD().qe());
					input.SetAttr(AuthKeys.IpAddress, session.qD().qP());
				} else {
					input.SetAttr(AuthKeys.Method, context.PeekItem().o(""));
				}
				input.SetAttr(AuthKeys.Script, script);
				input.SetAttr(AuthKeys.AuthToken, authToken);
				// First try: ask the authorize operation with the identity already known; the
				// returned message and code overwrite any earlier ones even when access is denied.
				RSBItem[] results = operationContext.GetFeed(SolviTiaor.AuthorizeOperation, input) as RSBItem[];
				if (results != null && results.Length > 0) {
					RSBItem result = results[0];
					string allow = result.GetAttr(AuthKeys.Allow);
					this.state.V = result.GetAttr(AuthKeys.ErrorMessage);
					this.state.W = result.GetAttr(AuthKeys.ErrorCode);
					if (allow != null && ByteConverter.EqualsIgnoreCase(allow, "true")) {
						allowed = true;
					}
				}
				if (!allowed) {
					string password = "";
					string loginUser = user;
					string authMethod = "";
					if (session != null) {
						FeedData headers = (FeedData)context.FindItem("");
						string authorization = headers.o("Authorization");
						if (authorization != null && ConnectionBase.MeasureLength<string>(authorization, 817, '̥') > 0) {
							// Only a header of at least two space-separated parts is used. For a
							// Basic scheme, the second part goes through br and is split on ':'
							// into user and password; other schemes keep the session user and an
							// empty password.
							string[] parts = ByteConverter.SplitStringArray(authorization, " ");
							if (parts.Length > 1) {
								authMethod = parts[0];
								string credentials = parts[1];
								if (S3FileService.S3Location.StringEquals<string, string>(ObjectStack.ToLowerText<string>(authMethod, 9, 52), "basic", 691, 713)) {
									credentials = ValueConverter.br(credentials);
									loginUser = ByteConverter.SplitStringArray(credentials, ":")[0];
									password = ByteConverter.SplitStringArray(credentials, ":")[1];
								}
							}
						}
					}
					// The authenticate operation is only called when there is a non-empty user or
					// token to send.
					if ((loginUser != null && ConnectionBase.MeasureLength<string>(loginUser, 659, 'ʇ') > 0) || (authToken != null && ConnectionBase.MeasureLength<string>(authToken, 502, 'Ǣ') > 0)) {
						RSBItem login = operationContext.CreateItem();
						login.SetAttr(AuthKeys.User, loginUser);
						login.SetAttr(AuthKeys.Password, password);
						login.SetAttr(AuthKeys.AuthMethod, authMethod);
						login.SetAttr(AuthKeys.AuthToken, authToken);
						login.SetAttr(AuthKeys.AuthTokenFromUrl, RandomAccessFile.ConcatStrings<object, object>("", tokenFromUrl, '͡', 847));
						results = operationContext.GetFeed(SolviTiaor.AuthenticateOperation, login) as RSBItem[];
						if (results != null && results.Length > 0) {
							RSBItem result = results[0];
							string allow = result.GetAttr(AuthKeys.Allow);
							this.state.V = result.GetAttr(AuthKeys.ErrorMessage);
							this.state.W = result.GetAttr(AuthKeys.ErrorCode);
							if (allow != null && ByteConverter.EqualsIgnoreCase(allow, "true")) {
								// After a successful login the session user is read again, and the
								// result's user is used when that is still empty.
								if (session != null) {
									user = session.qM();
								}
								if (user == null || ConnectionBase.MeasureLength<string>(user, 943, 'λ') == 0) {
									user = result.GetAttr(AuthKeys.User);
								}
							}
						}
					}
					// Authorization is asked once more with the identity that the login may have
					// produced; the token is not sent this time.
					if ((user != null && ConnectionBase.MeasureLength<string>(user, 141, '\u0099') > 0) || (authToken != null && ConnectionBase.MeasureLength<string>(authToken, 1016, 'Ϭ') > 0)) {
						input = operationContext.CreateItem();
						input.SetAttr(AuthKeys.User, user);
						input.SetAttr(AuthKeys.Roles, "");
						if (session != null) {
							input.SetAttr(AuthKeys.Method, session.qD().qe());
							input.SetAttr(AuthKeys.IpAddress, session.qD().qP());
						} else {
							input.SetAttr(AuthKeys.Method, context.PeekItem().o(""));
						}
						input.SetAttr(AuthKeys.Script, script);
						results = operationContext.GetFeed(SolviTiaor.AuthorizeOperation, input) as RSBItem[];
						if (results != null && results.Length > 0) {
							RSBItem result = results[0];
							string allow = result.GetAttr(AuthKeys.Allow);
							this.state.V = result.GetAttr(AuthKeys.ErrorMessage);
							this.state.W = result.GetAttr(AuthKeys.ErrorCode);
							if (allow != null && ByteConverter.EqualsIgnoreCase(allow, "true")) {
								allowed = true;
							}
						}
					}
				}
			}
			// A granted, non-empty user becomes the default user on the handler stored under
			// "_rsb" in the context items.
			if (allowed && user != null && ConnectionBase.MeasureLength<string>(user, 80, 'D') > 0) {
				ScriptAttributeHandler handler = (ScriptAttributeHandler)context.Items.X("_rsb");
				handler.DefaultAuthUser = user;
			}
			// Without a session there is no reply to change, so the method only returns false.
			if (!allowed && session != null) {
				FeedData headers = (FeedData)context.FindItem("");
				headers.yO("WWW-Authenticate", "Basic realm=\"Contoso Web Server\"");
				FeedData response = (FeedData)context.FindItem("_response");
				response.yO("statuscode", "401");
				response.yO("statusdescription", "Unauthorized.");
				session.qj().lq(401, "Unauthorized.");
			}
			return allowed;
		}

		/// <summary>
		/// Returns the error message saved by the last operation result, not a user name; it is
		/// empty until an operation replies.
		/// </summary>
		public string GetUser() {
			return this.state.V;
		}

		/// <summary>
		/// Returns the error code saved by the last operation result, not a password.
		/// </summary>
		public string GetPassword() {
			return this.state.W;
		}

		/// <summary>
		/// Removing the else node from the children keeps it out of the allowed branch; nodes with
		/// other tags are ignored.
		/// </summary>
		public void AttachElse(ConfigNode node) {
			if (node.tag is ElseElement) {
				this.state.L.RemoveChild(node);
				this.elseBlock = (ElseElement)node.tag;
			}
		}

		public static string ExtractUserName(Session session) {
			if (session == null) {
				return null;
			}
			string userName = null;
			string url = session.qD().qK();
			string basePath = session.qD().qg();
			string relative = ByteConverter.SubstringFrom(url, ConnectionBase.MeasureLength<string>(basePath, 121, 'm'));
			if (ConnectionBase.MeasureLength<string>(relative, 1001, 'Ͻ') > 1) {
				string[] segments = ByteConverter.SplitStringArray(relative, "/");
				foreach (string segment in segments) {
					if (CertificateCodec2.StartsWithText<string, string>(segment, "@", 576, 590) && ConnectionBase.MeasureLength<string>(segment, 866, 'Ͷ') > 1) {
						userName = ByteConverter.SubstringFrom(segment, 1);
						break;
					}
				}
			}
			return userName;
		}

		/// <summary>
		/// Used to rebuild a restriction without a config node, so formatters get a null node and
		/// state.L keeps its default value. Only non-null texts create formatters, which leaves the
		/// matching lists empty for the others.
		/// </summary>
		public RestrictBlock(int level, string user, string role, string authToken, bool isGlobal, string path) {
			this.IsGlobal = true;
			this.Level = FileLevel;
			this.roleFormatter = null;
			this.state.A = null;
			this.authTokenFormatter = null;
			this.state.F = new ObjectList();
			this.roles = new ObjectList();
			this.authTokens = new ObjectList();
			this.state.V = "";
			this.state.W = "";
			this.path = null;
			this.Level = level;
			if (user != null) {
				this.state.A = new Formatter(user, (ConfigNode)null);
			}
			if (role != null) {
				this.roleFormatter = new Formatter(role, (ConfigNode)null);
			}
			if (authToken != null) {
				this.authTokenFormatter = new Formatter(authToken, (ConfigNode)null);
			}
			this.IsGlobal = isGlobal;
			this.path = path;
		}

		/// <summary>
		/// Writes a constructor call with the same argument order as the second constructor. The
		/// last argument is emitted as the call text getFileBeingParsed(), not as the stored path.
		/// </summary>
		public string CompileBlock(CodeWriter writer) {
			if (this.Level == BlockLevel) {
				throw new RSBException("rsb:compile", "The block RSBRestrictKeyWord only should not be compiled via compileInit.");
			}
			if (this.state.L != null) {
				writer.WriteLocationComment(this.state.L).NewLine();
			}
			object[] arguments = new object[6];
			arguments[0] = this.Level;
			arguments[1] = this.state.A;
			arguments[2] = this.roleFormatter;
			arguments[3] = this.authTokenFormatter;
			arguments[4] = this.IsGlobal;
			arguments[5] = "getFileBeingParsed()";
			string declaration = writer.WriteDeclaration("RSBRestrictKeyWord", arguments) as string;
			writer.EndStatement();
			return declaration;
		}

		public void CompileRoot(CodeWriter writer) {
			if (this.Level == FileLevel) {
				throw new RSBException("rsb:compile", "The file RSBRestrictKeyWord only should be compiled via RSBRootKeyWord.");
			}
			if (this.state.L != null) {
				writer.WriteLocationComment(this.state.L).NewLine();
			}
			object[] arguments = new object[6];
			arguments[0] = this.Level;
			arguments[1] = this.state.A;
			arguments[2] = this.roleFormatter;
			arguments[3] = this.authTokenFormatter;
			arguments[4] = this.IsGlobal;
			arguments[5] = "getFileBeingParsed()";
			// The emitted code calls isAuthorized on a new restriction object and wraps every
			// child's own generated code in the true branch.
			writer.Write("if (").WriteCall("RSBRestrictKeyWord", arguments).Write(".isAuthorized(").Pop().Write(")) {").NewLine().Indent();
			ObjectList children = (ObjectList)this.state.L.ListChildren();
			ListCursor cursor = (ListCursor)children.i();
			while (cursor.HasNext()) {
				ExecutableNode child = (ExecutableNode)((ConfigNode)cursor.Next()).tag;
				if (child != null) {
					child.qh(writer);
				}
			}
			// The else branch is written only when an else element was attached, and the closing
			// brace comes after either branch.
			if (this.elseBlock != null) {
				writer.Outdent().Write("} else {").NewLine().Indent();
				this.elseBlock.qh(writer);
			}
			writer.Outdent().Write("}").NewLine();
		}

		public string GetPath() {
			return this.path;
		}

		public void SetPath(string path) {
			this.path = path;
		}

		internal sealed class RestrictionState {
			internal string Label;
			internal uu Owner;
			internal RestrictionState() {
			}
		}
	}
}
