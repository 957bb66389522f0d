using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DentalConfig;

namespace DentalGUIHelper
{
	/// <summary>
	/// Visual-tree, text-measuring and window-placement helpers.
	/// </summary>
	public static class UIHelper
	{
		/// <summary>
		/// The first descendant of type T in the visual tree, searched level by level; null when
		/// there is none.
		/// </summary>
		public static T FindChild<T>(this DependencyObject parent) where T : DependencyObject
		{
			if (parent == null)
			{
				return null;
			}
			Queue<DependencyObject> queue = new Queue<DependencyObject>();
			queue.Enqueue(parent);
			while (queue.Count > 0)
			{
				DependencyObject current = queue.Dequeue();
				if (!(current is Visual) && !(current is System.Windows.Media.Media3D.Visual3D))
				{
					continue;
				}
				int count = VisualTreeHelper.GetChildrenCount(current);
				for (int i = 0; i < count; i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(current, i);
					if (child is T found)
					{
						return found;
					}
					queue.Enqueue(child);
				}
			}
			return null;
		}

		/// <summary>
		/// The nearest ancestor of type T (the element itself not included); elements outside the
		/// visual tree are followed through their logical parent.
		/// </summary>
		public static T FindParent<T>(DependencyObject child) where T : DependencyObject
		{
			DependencyObject parent = GetParent(child);
			while (parent != null && !(parent is T))
			{
				parent = GetParent(parent);
			}
			return parent as T;
		}

		public static ScrollViewer FindParentScrollViewer(DependencyObject child)
		{
			return FindParent<ScrollViewer>(child);
		}

		private static DependencyObject GetParent(DependencyObject element)
		{
			if (element == null)
			{
				return null;
			}
			if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
			{
				DependencyObject visualParent = VisualTreeHelper.GetParent(element);
				if (visualParent != null)
				{
					return visualParent;
				}
			}
			return LogicalTreeHelper.GetParent(element);
		}

		/// <summary>
		/// Size of the text as the text block would render it on one line (its font, size and
		/// the monitor's scaling).
		/// </summary>
		public static Size MeasureString(string text, TextBlock textBlock)
		{
			FormattedText formattedText = GetFormattedText(text, textBlock);
			return new Size(formattedText.WidthIncludingTrailingWhitespace, formattedText.Height);
		}

		internal static FormattedText GetFormattedText(string text, TextBlock textBlock)
		{
			return new FormattedText(
				text ?? "",
				CultureInfo.CurrentCulture,
				textBlock.FlowDirection,
				new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
				textBlock.FontSize,
				textBlock.Foreground ?? Brushes.Black,
				VisualTreeHelper.GetDpi(textBlock).PixelsPerDip);
		}

		/// <summary>
		/// The text broken between words into at most lineCount lines whose longest line is as
		/// short as possible.
		/// </summary>
		public static string GetMinRagged(string text, int lineCount)
		{
			if (string.IsNullOrWhiteSpace(text) || lineCount <= 1)
			{
				return text;
			}
			string[] words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			int n = words.Length;
			lineCount = Math.Min(lineCount, n);
			// width[i, j]: characters of the words i..j-1 on one line.
			Func<int, int, int> width = (i, j) => words.Skip(i).Take(j - i).Sum(w => w.Length) + (j - i - 1);
			// best[k, j]: smallest longest line for the first j words on k lines; cut[k, j]: start of
			// the last of those lines.
			int[,] best = new int[lineCount + 1, n + 1];
			int[,] cut = new int[lineCount + 1, n + 1];
			for (int j = 1; j <= n; j++)
			{
				best[1, j] = width(0, j);
			}
			for (int k = 2; k <= lineCount; k++)
			{
				for (int j = k; j <= n; j++)
				{
					best[k, j] = int.MaxValue;
					for (int i = k - 1; i < j; i++)
					{
						int candidate = Math.Max(best[k - 1, i], width(i, j));
						if (candidate < best[k, j])
						{
							best[k, j] = candidate;
							cut[k, j] = i;
						}
					}
				}
			}
			List<string> lines = new List<string>();
			int end = n;
			for (int k = lineCount; k >= 1; k--)
			{
				int start = k == 1 ? 0 : cut[k, end];
				lines.Insert(0, string.Join(" ", words, start, end - start));
				end = start;
			}
			return string.Join(Environment.NewLine, lines);
		}

		/// <summary>
		/// Screen position (in device-independent units) for a window of the given size placed at
		/// the element: Top is the element's top edge, so a caller places the window above or
		/// below it; Left is the element's left edge, or with Right the window's right edge on the
		/// element's right edge (beside it with Outside), or centred with CenterHorizontal.
		/// </summary>
		public static WindowPositionToken GetWindowPositionRelativeToFrameworkElement(FrameworkElement element, AnchorPositon anchorPosition, Point windowSize)
		{
			PresentationSource source = PresentationSource.FromVisual(element);
			if (source?.CompositionTarget == null)
			{
				throw new InvalidOperationException("The anchor element is not shown on screen.");
			}
			Matrix fromDevice = source.CompositionTarget.TransformFromDevice;
			Point topLeft = fromDevice.Transform(element.PointToScreen(new Point(0, 0)));
			Point bottomRight = fromDevice.Transform(element.PointToScreen(new Point(element.ActualWidth, element.ActualHeight)));

			double left = topLeft.X;
			if (anchorPosition.HasFlag(AnchorPositon.CenterHorizontal))
			{
				left = (topLeft.X + bottomRight.X - windowSize.X) / 2;
			}
			else if (anchorPosition.HasFlag(AnchorPositon.Right))
			{
				left = anchorPosition.HasFlag(AnchorPositon.Outside) ? bottomRight.X : bottomRight.X - windowSize.X;
			}

			DpiScale dpi = VisualTreeHelper.GetDpi(element);
			return new WindowPositionToken
			{
				Left = (int)Math.Round(left),
				Top = (int)Math.Round(topLeft.Y),
				Width = (int)Math.Round(windowSize.X),
				Height = (int)Math.Round(windowSize.Y),
				DpiScaleX = dpi.DpiScaleX,
				DpiScaleY = dpi.DpiScaleY,
				DpiX = dpi.PixelsPerInchX,
				DpiY = dpi.PixelsPerInchY,
				AnchorPosition = anchorPosition,
			};
		}

		/// <summary>
		/// An open window that is, or shows, a control of the given type; with an owner, only the
		/// windows owned (directly or further up) by the owner's window count. Null when none is
		/// open.
		/// </summary>
		public static Window FindWindowForControl(Type type, DependencyObject owner)
		{
			if (type == null || Application.Current == null)
			{
				return null;
			}
			Window ownerWindow = owner == null ? null : (owner as Window ?? Window.GetWindow(owner));
			foreach (Window window in Application.Current.Windows.OfType<Window>())
			{
				if (ownerWindow != null && !IsOwnedBy(window, ownerWindow))
				{
					continue;
				}
				if (type.IsInstanceOfType(window) || type.IsInstanceOfType(window.Content)
					|| (window.Content is IHostedContent hosted && type.IsInstanceOfType(hosted.HostedContent)))
				{
					return window;
				}
			}
			return null;
		}

		private static bool IsOwnedBy(Window window, Window ownerWindow)
		{
			for (Window w = window.Owner; w != null; w = w.Owner)
			{
				if (w == ownerWindow)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Restores, shows and activates the open window found by FindWindowForControl and returns
		/// it; null when there is none.
		/// </summary>
		public static T BringToolWindowToForegroundIfExistsAndReturn<T>(Type ofThisType, DependencyObject owner) where T : Window
		{
			T window = FindWindowForControl(ofThisType, owner) as T;
			if (window == null)
			{
				return null;
			}
			if (window.WindowState == WindowState.Minimized)
			{
				window.WindowState = WindowState.Normal;
			}
			window.Show();
			window.Activate();
			return window;
		}
	}
}
