/*
 * Lets a PasswordBox password be bound through attached properties, either as a plain string or as
 * a SecureString. Setting Attach or AttachSecurePassword to true subscribes PasswordChanged, which
 * copies the box's text into Password or SecurePassword for each flag that is on. Setting those
 * properties from outside writes the value back into the box. The private IsUpdating flag is
 * raised while PasswordChanged writes the properties, so their change callbacks do not feed the
 * same value back into the box.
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
        public static readonly DependencyProperty PasswordProperty =
                DependencyProperty.RegisterAttached("Password",
                typeof(string), typeof(PasswordHelper),
                new FrameworkPropertyMetadata(string.Empty, OnPasswordPropertyChanged));

        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach",
            typeof(bool), typeof(PasswordHelper), new PropertyMetadata(false, Attach));

        public static readonly DependencyProperty SecurePasswordProperty =
            DependencyProperty.RegisterAttached("SecurePassword", typeof(SecureString),
            typeof(PasswordHelper),
            new PropertyMetadata(null, OnSecurePasswordPropertyChanged));

        public static readonly DependencyProperty AttachSecurePasswordProperty =
            DependencyProperty.RegisterAttached("AttachSecurePassword",
            typeof(bool), typeof(PasswordHelper), new PropertyMetadata(false, Attach));

        /// <summary>
        /// Private, so only PasswordChanged sets it, and it is true only during those writes.
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty =
            DependencyProperty.RegisterAttached("IsUpdating", typeof(bool),
            typeof(PasswordHelper));

        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        public static void SetAttachSecurePassword(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachSecurePasswordProperty, value);
        }

        public static bool GetAttachSecurePassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachSecurePasswordProperty);
        }

        public static SecureString GetSecurePassword(DependencyObject dp)
        {
            return (SecureString)dp.GetValue(SecurePasswordProperty);
        }

        public static void SetSecurePassword(DependencyObject dp, SecureString value)
        {
            dp.SetValue(SecurePasswordProperty, value);
        }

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

        private static void OnPasswordPropertyChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            // The handler is removed while Password is assigned, because that assignment raises
            // PasswordChanged, and it is added back afterwards. PasswordChanged checks both Attach
            // flags itself.
            passwordBox.PasswordChanged -= PasswordChanged;

            // While IsUpdating is set, the new value came from the box itself, so writing it back
            // is skipped.
            if (!GetIsUpdating(passwordBox))
            {
                passwordBox.Password = (string)e.NewValue;
            }

            passwordBox.PasswordChanged += PasswordChanged;
        }

        private static void OnSecurePasswordPropertyChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;

            passwordBox.PasswordChanged -= PasswordChanged;

            if (!(bool)GetIsUpdating(passwordBox))
            {
                SecureString secureString = (SecureString)e.NewValue;

                // A null or empty SecureString clears the box.
                if (secureString != null && secureString.Length > 0)
                {
                    passwordBox.Password = GetValueUnsafe(secureString);
                }
                else
                {
                    passwordBox.Password = "";
                }
            }

            passwordBox.PasswordChanged += PasswordChanged;
        }

        /// <summary>
        /// Shared by Attach and AttachSecurePassword. Turning a flag off removes the handler, and
        /// turning it on adds it.
        /// </summary>
        private static void Attach(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;

            if (passwordBox == null)
            {
                return;
            }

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
            var passwordBox = sender as PasswordBox;

            // Set before either property is written, and cleared after both, so both change
            // callbacks see it.
            SetIsUpdating(passwordBox, true);

            if (GetAttach(passwordBox))
            {
                SetPassword(passwordBox, passwordBox.Password);
            }

            if (GetAttachSecurePassword(passwordBox))
            {
                SetSecurePassword(passwordBox, passwordBox.SecurePassword);
            }

            SetIsUpdating(passwordBox, false);
        }

        /// <summary>
        /// Copies the text into an unmanaged Unicode buffer to build a managed string. The finally
        /// block zeroes and frees that buffer even when the conversion throws.
        /// </summary>
        private static string GetValueUnsafe(SecureString secureString)
        {
            IntPtr unsafeString = IntPtr.Zero;
            try
            {
                unsafeString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(unsafeString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unsafeString);
            }
        }
    }
}
