namespace MelmeTro
{
	/// <summary>
	/// Shared layout page of the web root (the compiled ".rst", which RSBTemplate wraps around each
	/// page of the root folder): runs the config and header includes, renders the page's own
	/// content, then the footer include, all against the same script context.
	/// </summary>
	internal sealed class _rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
	{
		/// <summary>
		/// Same base arguments as the help pages; the "*" is passed through unchanged.
		/// </summary>
		public _rst() : base(null, null, null, "*") {}

		protected internal override void Exec(QuadeRix.ScriptContext ctxi)
		{
			QuadeRix.IFileAccessor opctx_3 = QuadeRix.ContextFactory.CreateWrapper();

			// The header is only set when a wrapper exists and this keyword depth is at most 1;
			// otherwise rendering continues without it.
			if (opctx_3 != null && ctxi.Format.Validity.Depth() <= 1)
			{
				QuadeRix.IDirectoryWriter http_1 = opctx_3.CreateResponse();
				// Set before any include writes output, so the header goes out ahead of the body.
				http_1.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}

			// Config runs first so the header, content and footer that follow can use whatever it
			// sets up.
			QuadeRix.IncludeHandler.ExecuteIncluded(new QuadeRix.IncludeHandler("includes/config.rst", null, I()),ctxi);

QuadeRix.IncludeHandler.ExecuteIncluded(new QuadeRix.IncludeHandler("includes/header.rst", null, I()),ctxi);

// Page content goes between header and footer; a failure while rendering it is handed to the
// callback below instead of ending the page.
QuadeRix.TemplateRenderer.RenderTemplate(new QuadeRix.TemplateRenderer("[_master.content]", null, "_input", null, null, null, "clear", true, I(), new QuadeRix.ErrorCallback((RSBException exr, QuadeRix.ScriptContext ctxi_1) =>
{
	var try_1 = false;
	// "*" matches any exception, so every content failure takes the error include path.
	QuadeRix.CatchStatement trySignal = new QuadeRix.CatchStatement("*");
	// The local flag means the error include runs at most once per callback call.
	if (!try_1 && QuadeRix.CatchStatement.TryCatch(trySignal, exr, ctxi_1))
	{
		try_1 = true;
		// Cleanup runs even when the error include itself throws.
		try
		{
			QuadeRix.IncludeHandler.ExecuteIncluded(new QuadeRix.IncludeHandler("includes/error.rst", null, I()),ctxi_1);
		}
		finally { QuadeRix.CatchStatement.Cleanup(trySignal, ctxi_1); }
	}
	// True tells the renderer the failure was handled; false when nothing matched.
	return try_1;
}), null), ctxi);QuadeRix.IncludeHandler.ExecuteIncluded(new QuadeRix.IncludeHandler("includes/footer.rst", null, I()),ctxi);

		}

		/// <summary>
		/// The page acts as its own root keyword.
		/// </summary>
		public QuadeRix.HelpPageBase GetRootKeyWord()
		{
			return this;
		}

		public void ExecRSB(QuadeRix.ScriptContext ctxi)
		{
			QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
		}
	}
}
