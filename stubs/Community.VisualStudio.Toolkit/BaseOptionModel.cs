// Stand-in for the options part of Community.VisualStudio.Toolkit, which no package registry serves here:
// only the two types OptionsProvider uses. The page is a plain DialogPage of the VS SDK, which shows the
// model's properties in Tools > Options and loads and saves them in the user's settings.
using Microsoft.VisualStudio.Shell;

namespace Community.VisualStudio.Toolkit
{
    /// <summary>
    /// An options model: one instance of it holds the values in use.
    /// </summary>
    public abstract class BaseOptionModel<T> where T : BaseOptionModel<T>, new()
    {
        public static T Instance { get; } = new T();
    }

    /// <summary>
    /// An options page that shows and stores the properties of the model's instance.
    /// </summary>
    public class BaseOptionPage<T> : DialogPage where T : BaseOptionModel<T>, new()
    {
        public override object AutomationObject
        {
            get { return BaseOptionModel<T>.Instance; }
        }
    }
}
