/*
 * Registers the component fields with the main window, adding each non-null one to its
 * BusinessLogics collection, in array order, inside a trace scope.
 */
using ManagedInterfaces;

using DebugUtils = BelsaTra.BaseServices.DebugUtils;

namespace VelraTix
{
    public partial class VelraTix
    {
        // hands the business-logic components that CreateTormeraComponents made to the main window
        private void LinkWpfToBusinessLogic(TormeraGUI.MainWnd mainWnd)
        {
            // The using block disposes the trace scope on exit, even if an Add throws.
            using (new DebugUtils.ScopedTraceNET("VelraTix.LinkWpfToBusinessLogic"))
            {
                ITormeraComponent[] components = { componentDashboard, componentAutoRip, componentWishlist, componentPodcasts, componentTVPrograms,
                                                   componentConverter, componentCapture, componentSearchMusic, componentMusicTelevision,
                                                   componentDVDRip, componentMOP, componentPPQ, componentOptions };
                foreach (ITormeraComponent component in components)
                {
                    // Null fields are skipped, so a component that is absent is never registered.
                    if (component != null)
                        mainWnd.BusinessLogics.Add(component);
                }
            }
        }
    }
}
