/*
 * Exposes the googleearthkml formatter in this namespace, adding nothing.
 */
using MelmeTro;
using MelmeTro.ItemFormatters;



namespace MelmeTro.FeedFormatters
{
	public class KmlFormatter : googleearthkml
	{

	}
}
