/*
 * Declares markup callbacks. They cover start and end tags with prefix, local name and namespace,
 * escaped and raw text, comments and conditional comments, declarations, processing instructions,
 * doctypes, entity decoding and numbered lines.
 */
using System;

namespace SmtpOpsu
{
    internal interface IMailBuilder
    {
        void AppendEscapedText(String text);

        void AddComment(String comment);

        void AddEndTag(String prefix, String localName, String namespaceUri, bool isEmpty);

        void OnXmlDeclaration(String declaration);

        void OnLine(int code, String text);

        void DecodeEntity(String name, String[] values);

        void AppendRawText(String text);

        void AddDeclaration(String declaration);

        void AddProcessingInstruction(String instruction);

        void AddConditionalComment(String condition, String content);

        void AddStartTag(String prefix, String localName, String namespaceUri, bool isEmpty);

        void OnDocType(String name, String content);
    }
}
