/*
 * Fills in a view model's owner window once its control is shown. Setting the RegisterWindow
 * attached property on a Control hooks that control's IsVisibleChanged event. On each visibility
 * change, the handler reads the IViewOwnerWindow back from the same property. If that object has
 * no OwnerWindow yet, the handler assigns the window that hosts the control.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft;
using SYMENIA.VSIX.Behaviors.Contracts;

namespace SYMENIA.VSIX.Behaviors
{
    public static class AttachOwnerWindow
    {
        public static readonly DependencyProperty RegisterWindowProperty =
            DependencyProperty.RegisterAttached("RegisterWindow",
            typeof(IViewOwnerWindow),
            typeof(AttachOwnerWindow),
            new PropertyMetadata(null, OnRegisterWindowChanged));

        public static IViewOwnerWindow GetRegisterWindow(DependencyObject boundObj)
        {
            Assumes.NotNull(boundObj);
            return (IViewOwnerWindow)boundObj.GetValue(RegisterWindowProperty);
        }

        public static void SetRegisterWindow(DependencyObject boundObj, IViewOwnerWindow value)
        {
            Assumes.NotNull(boundObj);
            boundObj.SetValue(RegisterWindowProperty, value);
        }

        static void OnRegisterWindowChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs args)
        {
            Control targetControl = dpo as Control;

            // Targets that are not Controls are ignored and no handler is attached.
            if (targetControl == null)
            {
                return;
            }

            // Note: We can purposely leave off deregistration events for now, as I don't believe it is necessary.
            // We're simply opting to register at load instead of omit.
            if (args.OldValue == null)
            {
                // The handler is hooked only when the old value was null. Replacing one registrar
                // with another therefore adds no second handler, and the handler reads the current
                // registrar each time.
                targetControl.IsVisibleChanged += Control_IsVisibleChanged;
            }
        }

        private static void Control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is DependencyObject dpo && sender is Control c)
            {
                IViewOwnerWindow registrar = GetRegisterWindow(dpo);

                // An OwnerWindow that is already set is kept. If the control is not yet hosted,
                // Window.GetWindow returns null, so the property stays null and the next
                // visibility change tries again.
                if (registrar != null && registrar.OwnerWindow == null)
                {
                    registrar.OwnerWindow = Window.GetWindow(c);
                }
            }
        }
    }
}
