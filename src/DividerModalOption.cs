/// <summary>
/// Divider provides a spacing line (or lack thereof) between modal options in a given modal. Pair with a Spacer in the entries field in the inspector on a modal.
/// </summary>
public class DividerModalOption : ModalDrawerOption
{
    public class DividerOptionSetupData : ModalOptionSetupData
    {
        /// <summary>
        /// Divider does not require any data to set up.
        /// </summary>
        public DividerOptionSetupData() { }

        public override ModalDrawerEntryType EntryType()
        {
            return ModalDrawerEntryType.Divider;
        }
    }
}
