namespace CommandCodeWindowContextMenu
{
    public enum shortcutsType
    {
        TYPE_NONE = 0,
        TYPE_FINDTEXTTAB = (1 << 8) + 1,
        TYPE_FINDTEXTNEWTAB = (1 << 8) + 2,
        TYPE_FOCUSONHAWKEYE = (1 << 8) + 3,
        TYPE_SEARCHFORFILES = (1 << 8) + 4,
        TYPE_FINDLINKEDFILE = (1 << 8) + 5,
        TYPE_FINDINEXTERNAL = (1 << 8) + 6
    }

    public enum optionType
    {
        OPTION_NONE = 0,
        OPTION_TRIGGERSEARCHDELAY = 1,
        OPTION_INITIALRESULTS = 2
    }
}
