using System;
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper{
	public class FairStackPanel:Panel{
		//Measures the child elements of this stackpanel to prepare for arranging them. wants to be as big as available size, and every child gets a share of the width in proportion to its desired width.
		protected override Size MeasureOverride(Size availableSize){
			double sum=0;
			foreach(UIElement child in Children){
				child.Measure(availableSize);
				sum+=child.DesiredSize.Width;
			}
			// Scales each child to its share of the width, e.g. 300 available with desired widths
			// 50 and 100 gives a multiplier of 2 and widths 100 and 200.
			double multiplier=sum==0?0:availableSize.Width/sum;
			double maxHeight=0;
			foreach(UIElement child in Children){
				// Measuring again replaces DesiredSize, so ArrangeOverride places children at
				// these scaled widths.
				child.Measure(new Size(Double.IsInfinity(availableSize.Width)?availableSize.Width:child.DesiredSize.Width*multiplier,availableSize.Height));//an unlimited width is passed on as it is, 0*infinity would be NaN
				maxHeight=Math.Max(maxHeight,child.DesiredSize.Height);
			}
			return new Size((Double.IsInfinity(availableSize.Width)?sum:availableSize.Width),maxHeight);
		}//MeasureOverride

		//Arranges the child elements of this panel into a single horizontal row
		protected override Size ArrangeOverride(Size availableSize){
			Point xy=new Point(0,0);
			foreach(UIElement child in Children){
				// The last child takes all width left after the others.
				double width=child==Children[Children.Count-1]?availableSize.Width-xy.X:child.DesiredSize.Width;//this makes sure the last column fills the space
				child.Arrange(new Rect(xy,new Size(width,child.DesiredSize.Height)));
				xy.X+=width;
			}
			return availableSize;
		}//ArrangeOverride
	}//class FairStackPanel
}
