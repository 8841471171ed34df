/*
 * Holds only the root view model passed to its constructor.
 */
namespace SetupBootstrapper
{
    public class UpdateViewModel : PropertyNotifyBase
    {
        private RootViewModel root;

        public UpdateViewModel(RootViewModel root)
        {
            this.root = root;
        }
    }
}
