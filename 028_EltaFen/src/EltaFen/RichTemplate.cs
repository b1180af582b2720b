/*
 * Placeholder for rich templates in this edition: the constructor, SetTemplate and Render each
 * throw an RSBException coded rsb:rich_template, while GetTemplate returns null.
 */
namespace EltaFen
{
	internal sealed class RichTemplate
		: CompiledScript
	{
		public RichTemplate(string path, string content)
		{
			throw new MelmeTro.RSBException("rsb:rich_template", "Not supported in this edition.");
		}

		public TemplateResult GetTemplate()
		{
			IExecutable h = null;
			// The local is null, so the as-cast always yields null.
			return (object)h as TemplateResult;
		}

		public void SetTemplate(BusContext context)
		{
			throw new MelmeTro.RSBException("rsb:rich_template", "Not supported in this edition.");
		}

		public void Render()
		{
			throw new MelmeTro.RSBException("rsb:rich_template", "Not supported in this edition.");
		}
	}
}
