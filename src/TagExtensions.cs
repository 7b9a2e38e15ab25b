/*
 * Renders tags as spans in short or full form. Full falls back to the short content when the full
 * content is blank, and the TagObject overloads add the HTML-encoded description as a hover title.
 */
using System.Net;
using Microsoft.AspNetCore.Components;
using shared;

namespace manager
{
    public static class TagExtensions
	{

		public static MarkupString Short(this TagObject tag)
		{
			return new MarkupString($"<span class=\"tag tag-short mr-2\" title=\"{WebUtility.HtmlEncode(tag.Description)}\">{tag.Tag.ShortContent}</span>");
		}
	
		public static MarkupString Full(this TagObject tag)
		{
			string txt = (string.IsNullOrWhiteSpace(tag.Tag.Content) ? tag.Tag.ShortContent : tag.Tag.Content);
			return new MarkupString($"<span class=\"tag tag-full mr-2\" title=\"{WebUtility.HtmlEncode(tag.Description)}\">{txt}</span>");
		}

		/// <summary>
		/// Unlike the TagObject overloads, this one has no description, so no title attribute is
		/// emitted.
		/// </summary>
		public static MarkupString Full(this Tag tag)
		{
			string txt = (string.IsNullOrWhiteSpace(tag.Content) ? tag.ShortContent : tag.Content);
			return new MarkupString("<span class=\"tag tag-full mr-2\">" + txt + "</span>");
		}
	}
}
