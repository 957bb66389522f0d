/*
 * Attached properties mirror a PasswordBox's Password, which is not a dependency property, into a
 * bindable string (Password) or SecureString (SecurePassword). Setting Attach or
 * AttachSecurePassword to true subscribes PasswordChanged, which copies the box's value out to
 * whichever of the two is enabled. Values arriving through a binding flow the other way, in the
 * property-changed callbacks that write into the box. The private IsUpdating flag marks the
 * outward copy so that it is not written back into the box in the same pass.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public static class PasswordHelper
    {
        /// <summary>
        /// Bindable copy of the plain password; PasswordChanged writes it only when Attach is true.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password",
                typeof(string),
                typeof(PasswordHelper),
                new FrameworkPropertyMetadata(string.Empty, OnPasswordPropertyChanged));

        /// <summary>
        /// Attach and AttachSecurePassword share the Attach callback, which only adds or removes
        /// the PasswordChanged subscription.
        /// </summary>
        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached(
                "Attach",
                typeof(bool),
                typeof(PasswordHelper),
                new PropertyMetadata(false, Attach));

        public static readonly DependencyProperty SecurePasswordProperty =
            DependencyProperty.RegisterAttached("SecurePassword",
                typeof(SecureString),
                typeof(PasswordHelper),
                new PropertyMetadata(null, OnSecurePasswordPropertyChanged));

        public static readonly DependencyProperty AttachSecurePasswordProperty =
          DependencyProperty.RegisterAttached(
              "AttachSecurePassword",
              typeof(bool),
              typeof(PasswordHelper),
              new PropertyMetadata(false, Attach));

        /// <summary>
        /// Per-box reentrancy flag, true only between the two SetIsUpdating calls in
        /// PasswordChanged.
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty =
          DependencyProperty.RegisterAttached(
              "IsUpdating",
              typeof(bool),
              typeof(PasswordHelper));


        #region Normal Password
        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        #endregion

        #region Secure Passowrd

        #region AttachSecurePassword Methods
        public static void SetAttachSecurePassword(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachSecurePasswordProperty, value);
        }
        public static bool GetAttachSecurePassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachSecurePasswordProperty);
        }
        #endregion

        #region SecurePassword Methods
        public static SecureString GetSecurePassword(DependencyObject dp)
        {
            return (SecureString)dp.GetValue(SecurePasswordProperty);
        }
        public static void SetSecurePassword(DependencyObject dp, SecureString value)
        {
            dp.SetValue(SecurePasswordProperty, value);
        }

        #endregion
        #endregion

        #region Password

        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            // Unsubscribed while Password is assigned, so the box's own PasswordChanged does not
            // copy the value straight back out; it is re-subscribed afterwards.
            passwordBox.PasswordChanged -= PasswordChanged;

            // Skipped when the change came from PasswordChanged, because the box already holds
            // that value.
            if (!GetIsUpdating(passwordBox))
            {
                passwordBox.Password = (string)e.NewValue;
            }
            passwordBox.PasswordChanged += PasswordChanged;
        }

        private static void OnSecurePasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            passwordBox.PasswordChanged -= PasswordChanged;

            if (!GetIsUpdating(passwordBox))
            {
                SecureString newPass = (SecureString)e.NewValue;
                // A null or empty SecureString clears the box; otherwise its text is copied out
                // into a managed string, because Password only accepts a string.
                if (newPass != null && newPass.Length > 0)
                {
                    passwordBox.Password = GetValueUnsafe(newPass);
                }
                else
                {
                    passwordBox.Password = "";
                }
            }
            passwordBox.PasswordChanged += PasswordChanged;
        }

        #endregion

        #region Attach
        /// <summary>
        /// Non-PasswordBox targets are ignored. Checking the old value means turning a flag off
        /// removes the handler and turning it on adds it.
        /// </summary>
        private static void Attach(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is not PasswordBox passwordBox)
                return;

            if ((bool)e.OldValue)
            {
                passwordBox.PasswordChanged -= PasswordChanged;
            }

            if ((bool)e.NewValue)
            {
                passwordBox.PasswordChanged += PasswordChanged;
            }
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;

            SetIsUpdating(passwordBox, true);
            // Each enabled flag gets its own copy; with both enabled, Password is updated before
            // SecurePassword.
            if (GetAttach(passwordBox))
            {
                SetPassword(passwordBox, passwordBox.Password);
            }
            if (GetAttachSecurePassword(passwordBox))
            {
                SetSecurePassword(passwordBox, passwordBox.SecurePassword);
            }
            // Cleared only after both writes, so the property-changed callbacks that SetValue runs
            // synchronously see the flag set.
            SetIsUpdating(passwordBox, false);
        }

        private static string GetValueUnsafe(SecureString secureString)
        {
            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                // Copies the SecureString into an unmanaged Unicode buffer and builds a managed
                // string from it.
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                // The finally zeroes and frees the unmanaged copy whether or not the conversion
                // succeeded; the returned managed string stays in memory.
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }
        #endregion
    }
}
