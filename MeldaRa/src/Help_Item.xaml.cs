/*
 * Shows one entry of deviceConfigData.GridItems as an orange, draggable TextBlock placed on a Grid
 * by its Margin, and keeps that entry's OverlayRect and OverlayLine strings in step with what is
 * drawn. The constructor restores the label's size and position from OverlayRect, and the Loaded
 * handler writes back the measured box and redraws any saved line. Mouse down, move and up drive a
 * drag that raises Selected and Dragged. Attach stores an anchor point, and CreateLine draws a
 * line from it to the nearest of eight edge points of the label; the line is redrawn on every drag
 * step until Detach or Remove clears it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace MeldaRa
{
    /// <summary>
    /// Help_Item
    /// </summary>    
    public class Help_Item
    {
        /// <summary>
        /// dynamicLabel
        /// </summary>
        private readonly TextBlock dynamicLabel;
        /// <summary>
        /// DynamicLabel_Loaded
        /// </summary>
        private void DynamicLabel_Loaded(object sender, RoutedEventArgs e)
        {
            // Rewrites OverlayRect as "left_top_right_bottom" from the laid-out label, so the
            // record holds the rendered size; an empty record whose label sized to its text as
            // 84x21 at (10,10) becomes "10_10_94_31".
            m_deviceConfigData.GridItems[m_index].OverlayRect = Convert.ToInt32(dynamicLabel.Margin.Left)
               + "_" + Convert.ToInt32(dynamicLabel.Margin.Top) + "_" + Convert.ToInt32(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth)
               + "_" + Convert.ToInt32(dynamicLabel.Margin.Top + dynamicLabel.ActualHeight);

            // A saved line is "x1_y1_x2_y2", and only its first two fields, the fixed end, are
            // read here; Attach recomputes the label end. Drawing waits for Loaded because
            // GetAttachCorner needs ActualWidth and ActualHeight.
            if (m_deviceConfigData.GridItems[m_index].OverlayLine != "")
            {
                string[] paraArr =
                m_deviceConfigData.GridItems[m_index].OverlayLine.Split('_');
                Point pt = new Point(Convert.ToInt32(paraArr[0]), Convert.ToInt32(paraArr[1]));
                Attach(pt);
            }
        }

        /// <summary>
        /// Selected is raised on each left-button press on the label, and Dragged on each mouse
        /// move while dragging with the button held, including a move that is rejected by the
        /// bounds check.
        /// </summary>
        public event EventHandler Selected;
        public event EventHandler Dragged;

        /// <summary>
        /// m_oldPoint
        /// </summary>
        private Point m_oldPoint;
        /// <summary>
        /// True from a left press until release, or until a move would take the label out of the
        /// 500x500 area; MouseMove ignores input while it is false.
        /// </summary>
        private bool m_isMove;
        
        /// <summary>
        /// m_attach_pos
        /// </summary>
        private object m_attach_pos;
        /// <summary>
        /// m_attachLine
        /// </summary>
        private Line m_attachLine;
        /// <summary>
        /// m_layout_grid
        /// </summary>
        private readonly Grid m_layout_grid;
        /// <summary>
        /// m_index
        /// </summary>
        private readonly int m_index;
        /// <summary>
        /// m_deviceConfigData
        /// </summary>
        private readonly DeviceConfigData m_deviceConfigData;
        /// <summary>
        /// m_isAttached
        /// </summary>
        private bool m_isAttached;

        /// <summary>
        /// Help_Item
        /// </summary>
        public Help_Item(Grid grid, int index, DeviceConfigData deviceConfigData)
        {
            
            m_index = index;
            
            m_layout_grid = grid;
            m_deviceConfigData = deviceConfigData;
            // m_attach_pos is a boxed Point for the line's fixed end, or null when no line is
            // drawn; CreateLine and GetAttachCorner unbox it and so need it set.
            m_attach_pos = null;

            dynamicLabel = new TextBlock{
                Name = "CurrentLabel",
                Text = deviceConfigData.GridItems[index].Comment
            };

            dynamicLabel.Loaded += DynamicLabel_Loaded;
            // An empty OverlayRect means there is no saved box, so the label goes to (10,10) and
            // sizes to its text. Otherwise "20_30_120_52" gives Margin (20,30), Width 100 and
            // Height 22.
            if (deviceConfigData.GridItems[index].OverlayRect == "")
            {
                dynamicLabel.Margin = new Thickness(10, 10, 0, 0);
                
            }
            else
            {
                string[] paraArr =
                m_deviceConfigData.GridItems[index].OverlayRect.Split('_');

                dynamicLabel.Width = Convert.ToInt32(paraArr[2])
                    - Convert.ToInt32(paraArr[0]);
                dynamicLabel.Height = Convert.ToInt32(paraArr[3])
                    - Convert.ToInt32(paraArr[1]);
                dynamicLabel.Margin = new Thickness(
                    Convert.ToInt32(paraArr[0]),
                    Convert.ToInt32(paraArr[1]),
                    0, 0);
                if (m_deviceConfigData.GridItems[m_index].OverlayLine != "")
                {
                    // Reports attached before Loaded has set m_attach_pos and drawn the line,
                    // since the line's end point needs layout sizes.
                    m_isAttached = true;
                }
            }

            
            // Left/Top alignment in row 0, column 0 makes Margin.Left and Margin.Top the label's
            // offset from the grid's top-left corner, which all the position and line math
            // assumes.
            dynamicLabel.HorizontalAlignment = HorizontalAlignment.Left;
            dynamicLabel.VerticalAlignment = VerticalAlignment.Top;
            dynamicLabel.Padding = new Thickness(3, 2, 3, 2);
            dynamicLabel.Foreground = new SolidColorBrush(Colors.Black);
            dynamicLabel.Background = new SolidColorBrush(Colors.Orange);
            dynamicLabel.Cursor = Cursors.SizeAll;
            dynamicLabel.FontFamily = new System.Windows.Media.FontFamily("SegoeUI");
            dynamicLabel.FontSize = 13;
            dynamicLabel.FontWeight = FontWeights.SemiBold;

            Grid.SetRow(dynamicLabel, 0);
            Grid.SetColumn(dynamicLabel, 0);
            dynamicLabel.MouseLeftButtonDown += new MouseButtonEventHandler(DynamicLabel_MouseLeftButtonDown);
            dynamicLabel.MouseLeftButtonUp += new MouseButtonEventHandler(DynamicLabel_MouseLeftButtonUp);
            dynamicLabel.MouseMove += new MouseEventHandler(DynamicLabel_MouseMove);
            m_layout_grid.Children.Add(dynamicLabel);
        }
        
        /// <summary>
        /// DynamicLabel_MouseMove
        /// </summary>
        public void DynamicLabel_MouseMove(Object sender, MouseEventArgs e)
        {
            if (m_isMove)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // The old line is removed before the move and a fresh one is built by
                    // CreateLine afterwards, so each label keeps one line in the grid.
                    if (m_attach_pos != null)
                    {
                        m_layout_grid.Children.Remove(m_attachLine);
                    }
                    TextBlock tb = sender as TextBlock;

                    // Adds the pointer movement since the last accepted position to the margin:
                    // with Left 100 and the pointer going from X 200 to 215, wl is 115. Only
                    // differences of GetPosition(null) are used, so its reference element does not
                    // matter.
                    double wl = tb.Margin.Left + e.GetPosition(null).X - m_oldPoint.X;
                    double wt = tb.Margin.Top + e.GetPosition(null).Y - m_oldPoint.Y;

                    // The label must stay fully inside 0..500 on both axes; with ActualWidth 80,
                    // wl 430 is rejected because 510 is not below 500.
                    if (wl >= 0 && wt >= 0 &&
                        wl + tb.ActualWidth < 500 &&
                        wt  + tb.ActualHeight < 500)
                    {
                        tb.Margin = new Thickness(wl, wt, 0, 0);
                        // m_oldPoint advances only on accepted moves; on a rejected one the label
                        // stays put and dragging stops until the next press.
                        m_oldPoint = e.GetPosition(null);
                    }
                    else
                    {
                        m_isMove = false;
                    }
                    if (m_attach_pos != null)
                    {
                        // Redrawing also saves OverlayRect and OverlayLine; without a line, this
                        // class does not write the moved position to OverlayRect during the drag.
                        CreateLine();
                    }
                    Dragged?.Invoke(this, EventArgs.Empty);
                }
            }            
        }
        /// <summary>
        /// SetTextColor
        /// </summary>
        public void SetTextColor(System.Windows.Media.Color color)
        {
            dynamicLabel.Foreground = new SolidColorBrush(color);
        }

        /// <summary>
        /// SetSelection
        /// </summary>
        public void SetSelection(bool isSelected)
        {
            // Selection is shown only by text color, white on the orange background; either branch
            // replaces any color set by SetTextColor.
            if (isSelected)
            {
                dynamicLabel.Foreground = new SolidColorBrush(Colors.White);
            }
            else
            {
                dynamicLabel.Foreground = new SolidColorBrush(Colors.Black);
            }
        }

        /// <summary>
        /// DynamicLabel_MouseLeftButtonDown
        /// </summary>
        public void DynamicLabel_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                m_isMove = true;
                // Starting point for the first MouseMove delta.
                m_oldPoint = e.GetPosition(null);
                Selected?.Invoke(this, EventArgs.Empty);                
            }
        }
        
        /// <summary>
        /// DynamicLabel_MouseLeftButtonUp
        /// </summary>
        public void DynamicLabel_MouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            // Only ends the drag; the line and saved strings stay as the last move left them.
            m_isMove = false;
        }

        /// <summary>
        /// CreateLine
        /// </summary>
        public void CreateLine()
        {
            // Needs m_attach_pos set by Attach or the Loaded handler, since unboxing null throws;
            // the previous m_attachLine must already be out of the grid, because this replaces the
            // field.
            m_attachLine = new Line
            {
                X1 = ((Point)m_attach_pos).X,
                Y1 = ((Point)m_attach_pos).Y
            };

            Point pt = GetAttachCorner();
            m_attachLine.X2 = pt.X;
            m_attachLine.Y2 = pt.Y;
            // OverlayLine is stored as "x1_y1_x2_y2", the order the Loaded handler reads back.
            if (m_index >= 0)
            {
                m_deviceConfigData.GridItems[m_index].OverlayLine = Convert.ToInt32(m_attachLine.X1)
                    + "_" + Convert.ToInt32(m_attachLine.Y1) + "_" + Convert.ToInt32(m_attachLine.X2)
                    + "_" + Convert.ToInt32(m_attachLine.Y2);
                m_deviceConfigData.GridItems[m_index].OverlayRect = Convert.ToInt32(dynamicLabel.Margin.Left)
               + "_" + Convert.ToInt32(dynamicLabel.Margin.Top) + "_" + Convert.ToInt32(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth)
               + "_" + Convert.ToInt32(dynamicLabel.Margin.Top + dynamicLabel.ActualHeight);
            }
            SolidColorBrush MyBrush = new SolidColorBrush
            {
                Color = Colors.Orange
            };
            m_attachLine.StrokeThickness = 2;
            m_attachLine.Stroke = MyBrush;
            m_layout_grid.Children.Add(m_attachLine);
        }
        /// <summary>
        /// GetAttachCorner
        /// </summary>
        private Point GetAttachCorner()
        {
            double[] distArr = new double[8];
            Point[] pt = new Point[8];
            // Eight candidates: the four corners (0-3), then the midpoints of the left, top, right
            // and bottom edges (4-7). Distance is measured to the exact edge point, but the
            // returned point is moved inward 2 px at corners and 1 px at midpoints so the line
            // ends on the label.
            distArr[0] = Math.Sqrt(Math.Pow(dynamicLabel.Margin.Left - ((Point)m_attach_pos).X, 2) + Math.Pow(dynamicLabel.Margin.Top - ((Point)m_attach_pos).Y, 2));
            pt[0] = new Point(dynamicLabel.Margin.Left + 2, dynamicLabel.Margin.Top + 2);

            distArr[1] = Math.Sqrt(Math.Pow(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth - ((Point)m_attach_pos).X, 2) + Math.Pow(dynamicLabel.Margin.Top - ((Point)m_attach_pos).Y, 2));
            pt[1] = new Point(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth - 2, dynamicLabel.Margin.Top + 2);

            distArr[2] = Math.Sqrt(Math.Pow(dynamicLabel.Margin.Left - ((Point)m_attach_pos).X, 2) + Math.Pow(dynamicLabel.Margin.Top + dynamicLabel.ActualHeight - ((Point)m_attach_pos).Y, 2));
            pt[2] = new Point(dynamicLabel.Margin.Left + 2, dynamicLabel.Margin.Top + dynamicLabel.ActualHeight - 2);

            distArr[3] = Math.Sqrt(Math.Pow(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth - ((Point)m_attach_pos).X, 2) + Math.Pow(dynamicLabel.Margin.Top + dynamicLabel.ActualHeight - ((Point)m_attach_pos).Y, 2));
            pt[3] = new Point(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth - 2, dynamicLabel.Margin.Top + dynamicLabel.ActualHeight - 2);

            distArr[4] = Math.Sqrt(Math.Pow(dynamicLabel.Margin.Left - ((Point)m_attach_pos).X, 2) + Math.Pow(dynamicLabel.Margin.Top + dynamicLabel.ActualHeight / 2 - ((Point)m_attach_pos).Y, 2));
            pt[4] = new Point(dynamicLabel.Margin.Left + 1, dynamicLabel.Margin.Top + dynamicLabel.ActualHeight / 2);

            distArr[5] = Math.Sqrt(Math.Pow(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth / 2 - ((Point)m_attach_pos).X, 2) + Math.Pow(dynamicLabel.Margin.Top - ((Point)m_attach_pos).Y, 2));
            pt[5] = new Point(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth / 2, dynamicLabel.Margin.Top + 1);

            distArr[6] = Math.Sqrt(Math.Pow(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth - ((Point)m_attach_pos).X, 2) + Math.Pow(dynamicLabel.Margin.Top + dynamicLabel.ActualHeight / 2 - ((Point)m_attach_pos).Y, 2));
            pt[6] = new Point(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth - 1, dynamicLabel.Margin.Top + dynamicLabel.ActualHeight / 2);

            distArr[7] = Math.Sqrt(Math.Pow(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth / 2 - ((Point)m_attach_pos).X, 2) + Math.Pow(dynamicLabel.Margin.Top + dynamicLabel.ActualHeight - ((Point)m_attach_pos).Y, 2));
            pt[7] = new Point(dynamicLabel.Margin.Left + dynamicLabel.ActualWidth / 2, dynamicLabel.Margin.Top + dynamicLabel.ActualHeight - 1);

            // 10000 is only a starting bound; with strict < the first of equal distances wins, and
            // if none is below 10000 the top-left point is returned. Example: label at (100,50),
            // 80x20, anchor (0,60): the left midpoint at distance 100 beats both left corners at
            // about 100.5, giving (101,60).
            double value = 10000;
            int index = 0;
            for (int ii = 0; ii < 8; ii++)
            {
                if (distArr[ii] < value)
                {
                    value = distArr[ii];
                    index = ii;
                }
            }

            return pt[index];
        }

        /// <summary>
        /// Detach
        /// </summary>
        public void Detach()
        {
            // Clears OverlayLine but keeps OverlayRect, so the label's saved box survives.
            m_layout_grid.Children.Remove(m_attachLine);
            m_deviceConfigData.GridItems[m_index].OverlayLine = "";
            m_attach_pos = null;
            m_isAttached = false;
        }
        
        /// <summary>
        /// Remove
        /// </summary>
        public void Remove()
        {
            // After Detach, the label leaves the grid and both strings are emptied, so a new
            // Help_Item for this index starts at (10,10).
            Detach();
            m_layout_grid.Children.Remove(dynamicLabel);
            m_deviceConfigData.GridItems[m_index].OverlayLine = "";
            m_deviceConfigData.GridItems[m_index].OverlayRect = "";
        }


        /// <summary>
        /// pt uses the same coordinates as the label's Margin, because the line and the label are
        /// both added to the grid's first cell.
        /// </summary>
        public void Attach(Point pt)
        {
            m_attach_pos = pt;
            CreateLine();
            m_isAttached = true;
        }

        /// <summary>
        /// Reflects Attach, Detach and the constructor's check, not whether a Line is currently in
        /// the grid.
        /// </summary>
        public bool IsAttached()
        {
            return m_isAttached;
        }

        public int GetIndex()
        {
            return m_index;
        }
    }
}
