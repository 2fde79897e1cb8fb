/*
 * An event message with one flag: whether the selected device node comes from the source file or
 * from an OPC server. Two shared instances cover both cases.
 */
namespace Velnoza.QuickLoop.UI.Events
{
    public class DeviceNodeSelected
    {
        public DeviceNodeSelected(bool isDefinedInSourceFile)
        {
            this.IsDefinedInSourceFile = isDefinedInSourceFile;
        }

        public static readonly DeviceNodeSelected FromSourceFile = new DeviceNodeSelected(true);

        public static readonly DeviceNodeSelected FromOpcServer = new DeviceNodeSelected(false);

        public bool IsDefinedInSourceFile
        {
            get;
            private set;
        }
    }
}
