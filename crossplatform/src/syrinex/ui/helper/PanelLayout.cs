/*
 * Arranges exactly eleven child views. Child 0 holds the toolbar, child 1 sits above, children 2
 * and 3 form the left and right columns, child 4 sits at the bottom, and child 5 fills the centre.
 * The centre area is then split between children 6 to 10: side by side when the panel is wider
 * than tall, stacked otherwise. LayoutChildren stores the requested bounds under a lock with a
 * version counter and repeats LayoutAll until no newer bounds arrived during a pass. LayoutToolbar
 * places the toolbar's children in groups of four plus a trailing options view. The constructor
 * picks spacing constants by platform kind, and SetCollapsed switches to a mode where children 7
 * and 8 cover the whole panel.
 */
using System;
using System.Runtime.CompilerServices;
using syrinex.logger;
using syrinex.platform;
using Xamarin.Forms;

namespace syrinex.ui.helper {
    class PanelLayout : Layout<View> 
    {
        /// <summary>
        /// True on iOS or Android. It selects the spacing set and how LayoutToolbar vertically
        /// places the options view.
        /// </summary>
        private bool _isMobile;
        private double _horizontalMargin;
        private double _toolbarHeight;
        private double _toolbarTopMargin;
        private double _toolbarBottomMargin;
        private double _separatorSize;
        private double _statusOffset;
        private double _statusPadding;

        /// <summary>
        /// Guards _requestedBounds and _boundsVersion, which every LayoutChildren call reads and
        /// may write.
        /// </summary>
        private object _boundsLock = new object();
        private Rectangle _requestedBounds = Rectangle.Zero;

        /// <summary>
        /// Set only through SetCollapsed. When true, LayoutAll drops the side margin and gives
        /// children 7 and 8 the full panel.
        /// </summary>
        private bool _collapsed;
        /// <summary>
        /// Bumped each time LayoutChildren receives bounds that differ from the stored ones; a
        /// layout pass ends only when it is unchanged.
        /// </summary>
        private int _boundsVersion;

        public PanelLayout() {
            var f_a = PlatformSupport.CurrentPlatformKind;
            _isMobile = (f_a == PlatformKind.IOS || f_a == PlatformKind.ANDROID);

            // Mobile uses a 30-unit toolbar with no margin above or below it and a 20-unit
            // separator. Desktop uses a 40-unit toolbar with 10 above and 10 below, giving a
            // 60-unit band, and a 0.5 separator.
            if (_isMobile) {
                _horizontalMargin = 6.0;
                _toolbarHeight = 30.0;
                _toolbarTopMargin = 0.0;
                _toolbarBottomMargin = 0.0;
                _separatorSize = 20.0;
                _statusOffset = 20;
                _statusPadding = 10.0;
            }
            else {
                _horizontalMargin = 6.0;
                _toolbarHeight = 40.0;
                _toolbarTopMargin = 10.0;
                _toolbarBottomMargin = 10.0;
                _separatorSize = 0.5;
                _statusOffset = 30.0;
                _statusPadding = 10.0;
            }
        }

        protected override void LayoutChildren(double xp, double yp, double widthParent, double heightParent) {
            try {
                Rectangle f_rr;
                int f_version;
                lock (_boundsLock) {
                    // Repeating identical bounds leaves the version as it is, so the loop below
                    // then runs exactly once.
                    if (xp != _requestedBounds.X || yp != _requestedBounds.Y ||
                        widthParent != _requestedBounds.Width || heightParent != _requestedBounds.Height) {
                        _requestedBounds = new Rectangle(xp, yp, widthParent, heightParent);
                        _boundsVersion += 1;
                    }
                }

                // Snapshots the bounds, lays out, and exits only if no other call stored newer
                // bounds meanwhile. Otherwise it runs again with the latest bounds, so the final
                // arrangement always matches the last request.
                for (; ; ) {
                    lock (_boundsLock) {
                        f_rr = _requestedBounds;
                        f_version = _boundsVersion;
                    }

                    LayoutAll(f_rr.X, f_rr.Y, f_rr.Width, f_rr.Height);

                    lock (_boundsLock) {
                        if (f_version == _boundsVersion) {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex) when (LogException(ex)) {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LayoutAll(double xParent, double yParent, double widthParent, double heightParent) {
            // Adds the side margin only in landscape and only when the width exceeds both margins.
            // For example, 800x600 with margin 6 gives x+6 and width 788.
            if (!_collapsed) {
                if (widthParent > heightParent && widthParent > 2 * _horizontalMargin) {
                    xParent += _horizontalMargin;
                    widthParent -= 2 * _horizontalMargin;
                }
            }

            // Any count other than eleven throws; the filter above logs it and lets it propagate.
            if (Children.Count != 11) {
                throw new InvalidOperationException("Children.Count != 5");
            }

            AbsoluteLayout f_frameOverlayed = (AbsoluteLayout)Children[0];
            // Total height of the toolbar band including its margins, e.g. 40+10+10 = 60 on
            // desktop and 30 on mobile; everything below starts this far down.
            double f_bottomMenu = _toolbarHeight + _toolbarTopMargin + _toolbarBottomMargin;
            Rectangle f_rFrameOverlayed = new Rectangle(xParent, yParent + _toolbarTopMargin, widthParent, _toolbarHeight);
            f_frameOverlayed.Layout(f_rFrameOverlayed);

            LayoutToolbar(f_frameOverlayed);

            View f_top = Children[1];
            // Heights and widths of children 1 to 4 come from their HeightRequest and
            // WidthRequest, not from measurement, so these views need explicit requests.
            var f_cHeightTop = f_top.HeightRequest;
            Rectangle f_rtop = new Rectangle(xParent, yParent + f_bottomMenu, widthParent, f_cHeightTop);
            f_top.Layout(f_rtop);

            View f_left = Children[2];
            var f_widthLeft = f_left.WidthRequest;
            // The left column runs from under child 1 down to the panel's bottom edge, spanning
            // beside both the centre and the bottom view.
            Rectangle f_rleft = new Rectangle(xParent, yParent + f_bottomMenu + f_cHeightTop, f_widthLeft, heightParent - f_bottomMenu - f_cHeightTop);
            f_left.Layout(f_rleft);

            View f_right = Children[3];
            var f_widthRight = f_right.WidthRequest;
            // The x position starts at xParent, so it includes the side margin added above.
            Rectangle f_rright = new Rectangle(xParent + widthParent - f_widthRight, yParent + f_bottomMenu + f_cHeightTop, f_widthRight, heightParent - f_bottomMenu - f_cHeightTop);
            f_right.Layout(f_rright);

            View f_bottom = Children[4];
            var f_cHeightBottom = f_bottom.HeightRequest;
            // The bottom view spans only the gap between the two columns, and its y is the panel
            // height minus its requested height.
            Rectangle f_rbottom = new Rectangle(xParent + f_widthLeft, heightParent - f_cHeightBottom, widthParent - f_widthLeft - f_widthRight, f_cHeightBottom);
            f_bottom.Layout(f_rbottom);

            View f_mediaContainer = Children[5];
            // The centre rectangle lies between the columns, below child 1 and above child 4; the
            // same rectangle is passed to LayoutSideBySide or LayoutStacked.
            Rectangle f_rmediaContainer = new Rectangle(xParent + f_widthLeft, yParent + f_bottomMenu + f_cHeightTop, widthParent - f_widthLeft - f_widthRight, heightParent - f_bottomMenu - f_cHeightTop - f_cHeightBottom);
            f_mediaContainer.Layout(f_rmediaContainer);

            // When collapsed, children 6, 9 and 10 get no new bounds in this pass and keep their
            // previous ones.
            if (_collapsed) {
                Rectangle f_box = new Rectangle(xParent, yParent, widthParent, heightParent);
                Children[7].Layout(f_box);
                Children[8].Layout(f_box);
            }
            else {
                if (widthParent > heightParent) {
                    LayoutSideBySide(xParent + f_widthLeft, yParent + f_bottomMenu + f_cHeightTop, widthParent - f_widthLeft - f_widthRight, heightParent - f_bottomMenu - f_cHeightTop - f_cHeightBottom);
                }
                else {
                    LayoutStacked(xParent + f_widthLeft, yParent + f_bottomMenu + f_cHeightTop, widthParent - f_widthLeft - f_widthRight, heightParent - f_bottomMenu - f_cHeightTop - f_cHeightBottom);
                }
            }
        }

        /// <summary>
        /// Expects toolbar children in groups of four (frame, icon, label, hide view) followed by
        /// one options view. Integer division drops any remainder; for example, 9 children give 2
        /// groups, with the options view at index 8.
        /// </summary>
        private void LayoutToolbar(AbsoluteLayout item) {
            int f_numItems = item.Children.Count / 4;

            //result of measurements
            double f_maxOperationWidthRequest = 0;
            double f_maxOperationHeightRequest = 0;

            //measure max
            for (int ii = 0; ii < f_numItems; ii += 1) {
                View f_v = item.Children[ii * 4 + 2];
                var f_suggestedOperationSize = ((Label)f_v).Measure(double.MaxValue, double.MaxValue);
                if (f_suggestedOperationSize.Request.Width > f_maxOperationWidthRequest) {
                    f_maxOperationWidthRequest = f_suggestedOperationSize.Request.Width;
                }
                if (f_suggestedOperationSize.Request.Height > f_maxOperationHeightRequest) {
                    f_maxOperationHeightRequest = f_suggestedOperationSize.Request.Height;
                }
            }

            // The icon gets the toolbar height left above the label, e.g. 40 - 15 = 25 units
            // square.
            double f_iconHeight = _toolbarHeight - f_maxOperationHeightRequest;
            double f_iconWidth = _toolbarHeight;

            // Half the wider of icon and label gives a shared centre line. For example, label 60
            // and icon 25 give 30, so the icon starts at 17.5 and the label at 0.
            double f_larger = Math.Max(f_iconHeight, f_maxOperationWidthRequest) / 2;
            Rectangle f_ralltools = new Rectangle(0, 0, f_maxOperationWidthRequest + 6.0, f_iconWidth);
            Rectangle f_ricon = new Rectangle(f_larger - f_iconHeight / 2, 0, f_iconHeight, f_iconHeight);
            Rectangle f_rlabel = new Rectangle(f_larger - f_maxOperationWidthRequest / 2, f_iconHeight, f_maxOperationWidthRequest, f_maxOperationHeightRequest);
            Rectangle f_rHide = new Rectangle(0, 0, f_iconWidth, f_iconWidth);
            // Each visible group moves all four rectangles right by the widest label plus 6.
            double f_shiftx = f_maxOperationWidthRequest + 6.0;

            //measure icons
            for (int ii = 0; ii < f_numItems; ii += 1) {
                View f_frame = item.Children[ii * 4];
                View f_icon = item.Children[ii * 4 + 1];
                View f_label = item.Children[ii * 4 + 2];
                View f_hide = item.Children[ii * 4 + 3];

                AbsoluteLayout.SetLayoutBounds(f_frame, f_ralltools);
                AbsoluteLayout.SetLayoutBounds(f_icon, f_ricon);
                AbsoluteLayout.SetLayoutBounds(f_label, f_rlabel);
                AbsoluteLayout.SetLayoutBounds(f_hide, f_rHide);

                // A group advances the slot only if some part is visible, so fully hidden groups
                // overlap the next slot instead of leaving a gap.
                if (f_hide.IsVisible || f_icon.IsVisible || f_label.IsVisible || f_hide.IsVisible) {
                    f_ralltools.X += f_shiftx;
                    f_ricon.X += f_shiftx;
                    f_rlabel.X += f_shiftx;
                    f_rHide.X += f_shiftx;
                }

                //important for toucher
                ((CustomFrame)f_hide).DependentView = f_frame;
            }

            View f_optionsv = item.Children[f_numItems * 4];
            // After the loop, f_rHide.X is the start of the next free slot. The options view
            // begins 6 past it and takes the rest of the toolbar width, at least 10.
            var f_requestedWidth = f_rHide.X + 6.0;
            var f_restWidth = ((View)item).Width - f_requestedWidth;
            if (f_restWidth < 10.0) {
                f_restWidth = 10.0;
            }
            var f_requestedOperationSize = f_optionsv.Measure(f_restWidth, _toolbarHeight);

            double f_optionsv_yPos;
            // Mobile centres the options view in the toolbar. Desktop bottom-aligns it with the
            // icon rectangle: y = icon.Y + icon.Height - height.
            if (_isMobile) {
                f_optionsv_yPos = (_toolbarHeight - f_requestedOperationSize.Request.Height) / 2;
            }
            else {
                f_optionsv_yPos = f_ricon.Y + (f_ricon.Height - f_requestedOperationSize.Request.Height);
            }

            Rectangle f_optionsvRectangle = new Rectangle(f_requestedWidth, f_optionsv_yPos, f_restWidth, f_requestedOperationSize.Request.Height);
            AbsoluteLayout.SetLayoutBounds(f_optionsv, f_optionsvRectangle);
        }

        /// <summary>
        /// Splits the centre 70/30 across. For w = 1000, child 6 gets 700 and child 7 gets the
        /// right 300. Child 8 uses the same column but starts _statusOffset lower. Child 9 is a
        /// _separatorSize-wide strip centred on the boundary, and child 10 straddles the column's
        /// top edge.
        /// </summary>
        private void LayoutSideBySide(double xp, double yp, double w, double h) {
            View f_effectNames = Children[6];
            double f_wr1 = w * 0.7;
            Rectangle f_r1EffectNames = new Rectangle(xp, yp, f_wr1, h);
            f_effectNames.Layout(f_r1EffectNames);

            View f_frame = Children[7];
            double f_wr2 = w - f_wr1;
            Rectangle f_R2BigFrame = new Rectangle(xp + f_wr1, yp, f_wr2, h);
            f_frame.Layout(f_R2BigFrame);

            View f_resolutionInfo = Children[8];
            double f_w3 = w - f_wr1;
            Rectangle f_R3ResolutionInfo = new Rectangle(xp + f_wr1, yp + _statusOffset, f_w3, h - _statusOffset);
            f_resolutionInfo.Layout(f_R3ResolutionInfo);

            View f_colorButton = Children[9];
            double f_wColori = _separatorSize;
            Rectangle f_r4ColorButton = new Rectangle(xp + f_wr1 - _separatorSize * 0.5, yp, f_wColori, h);
            f_colorButton.Layout(f_r4ColorButton);

            View f_statusLabel = Children[10];
            // For example, desktop gives 30 + 2*10 = 50 high, starting 10 above yp.
            double f_hStatusLabel = _statusOffset + 2 * _statusPadding;
            Rectangle f_r5StatusLabel = new Rectangle(xp + f_wr1, yp - _statusPadding, w - f_wr1, f_hStatusLabel);
            f_statusLabel.Layout(f_r5StatusLabel);
        }

        /// <summary>
        /// Splits the centre 60/40 vertically. For h = 500, child 6 is 300 high and child 7 fills
        /// the lower 200. Child 8 starts 30 lower with 170 on desktop. Child 9 is a horizontal
        /// strip centred on the boundary, and child 10 straddles it.
        /// </summary>
        private void LayoutStacked(double xp, double yp, double w, double h) {
            View f_effectNames = Children[6];
            double f_hr1 = h * 0.6;
            Rectangle f_r1EffectNames = new Rectangle(xp, yp, w, f_hr1);
            f_effectNames.Layout(f_r1EffectNames);

            View f_frame = Children[7];
            double f_hr2 = h - f_hr1;
            Rectangle f_R2BigFrame = new Rectangle(xp, yp + f_hr1, w, f_hr2);
            f_frame.Layout(f_R2BigFrame);

            View f_resolutionInfo = Children[8];
            double f_h3 = h - f_hr1 - _statusOffset;
            Rectangle f_R3ResolutionInfo = new Rectangle(xp, yp + f_hr1 + _statusOffset, w, f_h3);
            f_resolutionInfo.Layout(f_R3ResolutionInfo);

            View f_colorButton = Children[9];
            double f_wColori = _separatorSize;
            Rectangle f_r4ColorButton = new Rectangle(xp, yp + f_hr1 - _separatorSize * 0.5, w, f_wColori);
            f_colorButton.Layout(f_r4ColorButton);

            View f_statusLabel = Children[10];
            double f_hStatusLabel = _statusOffset + 2 * _statusPadding;
            Rectangle f_r5StatusLabel = new Rectangle(xp, yp + f_hr1 - _statusPadding, w, f_hStatusLabel);
            f_statusLabel.Layout(f_r5StatusLabel);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPanUpdated(object sender, PanUpdatedEventArgs e) {
            System.Console.WriteLine(string.Format("x{0}_gid{1}_xtotal{2}_ytotal{3}", e.GestureId, e.StatusType, e.TotalX, e.TotalY));
        }

        /// <summary>
        /// Measures every child with the panel's own constraints but ignores their results, always
        /// requesting 10000x10000 with a 50x50 minimum.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint) 
        {
            foreach(var f_v in Children) {
                f_v.Measure(widthConstraint, heightConstraint);
            }

            //this is maxsize we will allocate
            Size f_maxsize = new Size(10000, 10000);

            Size f_minSize = new Size(50, 50);

            return new SizeRequest(f_maxsize, f_minSize);
        }

        /// <summary>
        /// Invalidating forces a new layout pass so LayoutAll applies the new mode.
        /// </summary>
        internal void SetCollapsed(bool collapsed) {
            _collapsed = collapsed;
            InvalidateLayout();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool LogException(Exception ex) {
            Logger.error(Logger.GetLogPrefix(), "Exception", ex);
            return false;
        }
    }
}
