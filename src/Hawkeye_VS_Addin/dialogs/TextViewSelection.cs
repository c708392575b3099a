namespace CommandCodeWindowContextMenu
{
    /// <summary>
    /// A line and column in the active text view.
    /// </summary>
    public struct TextViewPosition
    {
        /// <summary>
        /// No range is checked; line and column hold whatever the caller passes.
        /// </summary>
        public TextViewPosition(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; }
        public int Column { get; }
    }

    /// <summary>
    /// The selection in the active text view and its text.
    /// </summary>
    public struct TextViewSelection
    {
        /// <summary>
        /// Text is stored as given and is not derived from the two positions.
        /// </summary>
        public TextViewSelection(TextViewPosition start, TextViewPosition end, string text)
        {
            StartPosition = start;
            EndPosition = end;
            Text = text;
        }

        public TextViewPosition StartPosition { get; }
        public TextViewPosition EndPosition { get; }
        public string Text { get; }
    }
}
