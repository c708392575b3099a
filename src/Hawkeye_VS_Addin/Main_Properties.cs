namespace Microsoft.Hawkeye_VS_Addin
{
    /// <summary>
    /// Values the views share: the package and the options in use.
    /// </summary>
    public class Main_Properties
    {
        public static Main_Properties Instance { get; } = new Main_Properties();

        /// <summary>
        /// The add-in's package, set when Visual Studio initializes it.
        /// </summary>
        public object AddinPackageRef { get; set; }

        /// <summary>
        /// How many results a search asks for at first.
        /// </summary>
        public int InitialResultCount
        {
            get { return General.Instance.OptionInitialResults; }
        }
    }
}
