namespace QuadeRix
{
    /// <summary>
    /// The events an EdiConnector reports while it reads a document, under the names it raises
    /// them by: an error (OnResult), a schema to resolve (OnEvent), a warning (OnFullElement),
    /// interchange start and end (OnSegmentStart, OnEndInterchange), functional group start and
    /// end (OnElementEnd, OnEndSegment), transaction set start and end (OnCompositeStart,
    /// OnChars), loop start and end (OnText, OnClose) and a data segment
    /// (OnProcessingInstruction).
    /// </summary>
    internal interface IParseListener
    {
        void OnResult(int code, string message);
        void OnEvent(string transactionCode, string standardVersion);
        void OnFullElement(int code, string message, int segmentNumber, string segmentTag, string technicalError, string segmentError, string elementError, int elementPosition);
        void OnSegmentStart(string tag, string controlNumber, string fullSegment);
        void OnElementEnd(string tag, string controlNumber, string fullSegment);
        void OnCompositeStart(string tag, string controlNumber, string code, string fullSegment);
        void OnText(string name);
        void OnClose();
        void OnChars(string tag, string controlNumber, int count, string fullSegment);
        void OnEndSegment(string tag, string controlNumber, int count, string fullSegment);
        void OnEndInterchange(string tag, string controlNumber, string fullSegment);
        void OnProcessingInstruction(string tag, string name, string loopName, string fullSegment);
    }
}
