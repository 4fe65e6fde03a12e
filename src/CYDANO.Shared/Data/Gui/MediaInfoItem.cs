namespace CYDANO.Shared.Data.Gui
{
    /// <summary>
    /// A line of a media file's information: a heading when it has no value
    /// </summary>
    public class MediaInfoItem
    {
        public MediaInfoItem(string name) : this(name, null, 0, false)
        {
        }

        public MediaInfoItem(string name, object val) : this(name, val, 0, false)
        {
        }

        public MediaInfoItem(string name, object val, bool highlighted) : this(name, val, 0, highlighted)
        {
        }

        public MediaInfoItem(string name, bool highlighted) : this(name, null, 0, highlighted)
        {
        }

        public MediaInfoItem(string name, object val, int hOffset, bool highlighted)
        {
            Name = name;
            Val = val;
            HOffset = hOffset;
        }

        public string Name { get; private set; }

        public object Val { get; private set; }

        /// <summary>Indent of the line; 0 for none</summary>
        public int HOffset { get; private set; }
    }
}
