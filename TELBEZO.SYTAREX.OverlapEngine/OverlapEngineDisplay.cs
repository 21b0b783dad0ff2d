/*
 * Draws a scrollable timeline of the MethodResource elements in an XML overlap status document.
 * The horizontal scale is the number of seconds times the zoom factor. Setting OverlapStatus
 * parses the text into doc. Each paint then walks the document in Packed or Stacked layout and
 * queues PaintObjects: a time grid, an entry per MethodResource and, in Stacked mode, objects
 * linking consecutive PAL entries. DrawPaintList then paints that queue and empties it. totalWidth
 * and totalHeight are fields shared by the layout methods and kept between paints; they size the
 * time grid and the current-time line and end up in AutoScrollMinSize.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;

namespace TELBEZO.SYTAREX.OverlapEngine
{
	internal class OverlapEngineDisplay : ScrollableControl
	{
		/// <summary>
		/// Pixels per second of schedule time; it also scales row heights, 15 × zoom for instrument
		/// and PAL rows and 10 × zoom for resource rows.
		/// </summary>
		private float localZoom = 2.0f;
		private const float DefaultZoom = 2.0f;
		private bool showLabels = true;
		int totalHeight;
		int totalWidth;
		/// <summary>
		/// Filled during layout and emptied by DrawPaintList at the end of every paint;
		/// DrawTimeGrid keeps the time grid at index 0 so it is painted first.
		/// </summary>
		readonly List<PaintObject> paintObjects = new List<PaintObject>();
		/// <summary>
		/// Holds the last successfully parsed status; it is emptied when parsing fails.
		/// </summary>
		readonly XmlDocument doc;
		readonly Color[] colors = new[] { Color.LightSalmon, Color.MediumAquamarine, Color.DarkGray };
		Point pt;
		/// <summary>
		/// Remembers the colour given to each ID for the life of the control, across documents, so
		/// an ID keeps its colour when a new status is loaded.
		/// </summary>
		readonly List<ColorManager> colorList = new List<ColorManager>();
		private readonly System.Threading.Timer timer;
		private DrawMode drawMode;
		private string overlapStatus;
		private bool showCurrentTime = false;
		/// <summary>
		/// Index into colors for the next ID not yet seen; it wraps to 0 after the last entry.
		/// </summary>
		private int colorIterator;
		private IContainer components;

		public OverlapEngineDisplay()
		{
			InitializeComponent();
			SetStyle(ControlStyles.UserPaint |
									ControlStyles.AllPaintingInWmPaint |
									ControlStyles.DoubleBuffer, true);
			AutoScroll = true;
			doc = new XmlDocument();
			// With no resolver, LoadXml does not fetch external DTDs or entities.
			doc.XmlResolver = null;
			pt = AutoScrollPosition;
			// Created stopped; ShowCurrentTime starts and stops it.
			timer = new System.Threading.Timer(OnTimer, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
		}

		/// <summary>
		/// Runs on a thread-pool thread once a second while ShowCurrentTime is on, so the
		/// current-time line is redrawn as time passes.
		/// </summary>
		private void OnTimer(object state)
		{
			Invalidate();
		}

		#region Public Properties

		public DrawMode DrawMode
		{
			get { return drawMode; }
			set
			{
				// Only a real change resets the scroll position to the origin and repaints.
				if (value != drawMode)
				{
					drawMode = value;
					pt.X = 0;
					pt.Y = 0;
					AutoScrollPosition = pt;
					Invalidate();
				}
			}
		}

		public String OverlapStatus
		{
			get { return overlapStatus; }
			set
			{
				// A null value is ignored and the previous status stays. An empty string is stored
				// and returned by the getter, but doc keeps its old content and no repaint is
				// requested.
				if (value != null)
				{
					this.overlapStatus = value;
					if (overlapStatus.Length > 0)
					{
						pt.X = 0;
						pt.Y = 0;
						AutoScrollPosition = pt;
						try
						{
							doc.LoadXml(value);
						}
						catch (XmlException)
						{
							// The previous document is not drawn for text that is not XML, and the
							// caller learns of the error.
							doc.RemoveAll();
							Invalidate();
							throw;
						}
						Invalidate();
					}
				}
			}
		}

		public float ZoomFactor
		{
			get { return localZoom; }
			set
			{
				localZoom = value;
				Invalidate();
			}
		}

		public bool ShowLabels
		{
			get { return showLabels; }
			set
			{
				showLabels = value;
				Invalidate();
			}
		}

		public bool ShowCurrentTime
		{
			get { return showCurrentTime; }
			set
			{
				if (value)
				{
					// Fires at once, then every 1000 ms.
					timer.Change(0, 1000);
				}
				else
				{
					timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
					// Stopping the timer leaves the last line on screen, so one more repaint
					// removes it.
					Invalidate();
				}
				showCurrentTime = value;
			}
		}

		#endregion

		protected override void OnScroll(ScrollEventArgs se)
		{
			base.OnScroll(se);
			switch (se.ScrollOrientation)
			{
				case ScrollOrientation.HorizontalScroll:
					// pt keeps the negated scroll value so TranslateTransform can use it directly:
					// scrolling right to 120 gives pt.X = -120 and shifts all drawing 120 px left.
					pt.X = -se.NewValue;
					break;
				case ScrollOrientation.VerticalScroll:
					pt.Y = -se.NewValue;
					break;
			}
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			Graphics gfx = pe.Graphics;
			base.OnPaint(pe);
			// The translation applies to everything drawn on gfx afterwards, so the layout code
			// works in unscrolled coordinates.
			gfx.TranslateTransform(pt.X, pt.Y);
			gfx.Clear(Color.Black);
			SmoothingMode currentMode = gfx.SmoothingMode;
			gfx.SmoothingMode = SmoothingMode.AntiAlias;
			switch (drawMode)
			{
				case DrawMode.Packed:
					DrawPacked(pe.Graphics, true, localZoom, showLabels);
					break;
				case DrawMode.Stacked:
					DrawStacked(pe.Graphics, true, localZoom, showLabels);
					break;
				default:
					// Reached only for a value outside the enum, such as a cast integer.
					throw new ArgumentOutOfRangeException("DrawMode", drawMode, "Invalid value for DrawMode. Valid values names are " + string.Join(",", Enum.GetNames(typeof(DrawMode))));
			}

			// Layout only queues objects and they are painted here, after the current-time line,
			// which DrawNow draws directly.
			DrawPaintList();
			// Set after layout because only then are this paint's totals known; the scroll bars
			// follow the content size.
			this.AutoScrollMinSize = new Size(totalWidth, totalHeight);
			gfx.SmoothingMode = currentMode;
		}

		private void DrawPaintList()
		{
			foreach (PaintObject po in paintObjects)
			{
				po.Paint();
			}
			paintObjects.Clear();
		}

		private void DrawStacked(Graphics gfx, bool enableBorder, float zoom, bool showLabel)
		{
			// Blocks start 10 px down and are 20 px apart in this layout.
			float y = 10;
			XmlNodeList nl = doc.SelectNodes("/OverlapPreview/OverlapStatus");
			if (nl != null)
			{
				if (nl.Count > 0)
				{
					int widest = 0;
					foreach (XmlNode node in nl)
					{
						DrawStacked(gfx, enableBorder, zoom, showLabel, node, ref y);
						widest = Math.Max(widest, totalWidth);
						y += 20; // Add a padding between two OverlapStatus element
					}
					// The scroll width is that of the widest block, not of the last one.
					totalWidth = widest;
				}
				else // Single OverlapStatus element without MSRR.....
				{
					// Without an OverlapPreview wrapper the root element itself is drawn; a
					// document matching neither path draws nothing and leaves the totals of the
					// last paint.
					XmlNode node = doc.SelectSingleNode("/OverlapStatus");
					if (node != null)
					{
						DrawStacked(gfx, enableBorder, zoom, showLabel, node, ref y);
					}
				}
			}
		}

		/// <summary>
		/// The time span runs from the first instrument MethodResource's MethodStartUTC to the last
		/// one's EndUTC, so document order matters. Each instrument takes two rows of height h: its
		/// own row and a row for PAL entries with the same ID, whether or not any exist. With zoom
		/// 2, h is 30; a block starting at y = 10 puts the first instrument at 10 and its PAL row
		/// at 40, and leaves y at 70.
		/// </summary>
		private void DrawStacked(Graphics gfx, bool enableBorder, float zoom, bool showLabel, XmlNode overlapStatusNode, ref float y)
		{
			DateTime firstMSUTC = default(DateTime), lastEndUTC;
			float width = 0;
			float h = 15 * zoom;
			XmlNodeList methodResourceNodes = overlapStatusNode.SelectNodes("Instrument/MethodResource");
			if (methodResourceNodes != null && methodResourceNodes.Count > 0)
			{
				XmlNode node = methodResourceNodes.Item(0);
				// GetNamedItem returns null for a missing attribute, so every MethodResource needs
				// MethodStartUTC, EndUTC and ID, or painting throws.
				firstMSUTC = XmlConvert.ToDateTime(node.Attributes.GetNamedItem("MethodStartUTC").Value, XmlDateTimeSerializationMode.Utc);
				XmlNode lastNode = methodResourceNodes.Item(methodResourceNodes.Count - 1);
				lastEndUTC = XmlConvert.ToDateTime(lastNode.Attributes.GetNamedItem("EndUTC").Value, XmlDateTimeSerializationMode.Utc);
				TimeSpan s = lastEndUTC.Subtract(firstMSUTC);
				// For example, a 90-second span at zoom 2 gives width 180 and totalWidth 181.
				width = Convert.ToSingle(s.TotalSeconds) * zoom;
				DrawTimeGrid(gfx, width, zoom, firstMSUTC);
				foreach (XmlNode n in methodResourceNodes)
				{
					DrawMethodResource(gfx, firstMSUTC, y, h, enableBorder, n, zoom, showLabel);
					y += h;
					totalHeight = Convert.ToInt32(y + h) + 1;
					// foreach captured the instrument list when the loop started, so reassigning
					// methodResourceNodes here doesn't change what the outer loop visits. PAL entries
					// sharing this ID all go on the same row.
					methodResourceNodes = overlapStatusNode.SelectNodes("PAL/MethodResource[@ID=\"" + n.Attributes.GetNamedItem("ID").Value + "\"]");
					if (methodResourceNodes != null && methodResourceNodes.Count > 0)//PALs exists under instr
					{
						for (int i = 0; i < methodResourceNodes.Count; i++)
						{
							DrawMethodResource(gfx, firstMSUTC, y, h, enableBorder, methodResourceNodes[i], zoom, showLabel);
							if (i > 0)
							{
								// Each PAL entry is linked to the previous one in document order,
								// all on this row.
								DrawStackedConnect(gfx, firstMSUTC, y, h, zoom, methodResourceNodes[i - 1], methodResourceNodes[i]);
							}
						}
					}
					y += h;
					totalHeight = Convert.ToInt32(y + h) + 1;
				}
			}
			// A block without instrument entries leaves width 0 and keeps totalWidth from the
			// previous block or paint.
			if (width > 0)
				totalWidth = Convert.ToInt32(width) + 1;
			DrawNow(gfx, firstMSUTC, zoom);
		}

		private void DrawStackedConnect(Graphics gfx, DateTime firstMSUTC, float y, float h, float zoom, XmlNode first, XmlNode second)
		{
			paintObjects.Add(new PaintObject(gfx, firstMSUTC, y, h, zoom, first, second));
		}

		private void DrawPacked(Graphics gfx, bool enableBorder, float zoom, bool showLabel)
		{
			float y = 10; // Start the height from 10 snaps
			XmlNodeList nl = doc.SelectNodes("/OverlapPreview/OverlapStatus");
			if (nl != null)
			{
				if (nl.Count > 0)
				{
					int widest = 0;
					foreach (XmlNode node in nl)
					{
						DrawPacked(gfx, enableBorder, zoom, showLabel, node, ref y);
						widest = Math.Max(widest, totalWidth);
						y += 10; // Add a padding between two OverlapStatus element
					}
					// The scroll width is that of the widest block, not of the last one.
					totalWidth = widest;
				}
				else // Single OverlapStatus element without MSRR.....
				{
					XmlNode node = doc.SelectSingleNode("/OverlapStatus");
					if (node != null)
					{
						DrawPacked(gfx, enableBorder, zoom, showLabel, node, ref y);
					}
				}
			}
		}

		/// <summary>
		/// All entries of a group share one row. The instrument row and the PAL row are 15 × zoom
		/// high, then six resource rows of 10 × zoom follow for ResourceIndex 1 to 6. The time span
		/// comes from the first non-empty group, checked instrument first. With zoom 2 and y = 10
		/// the rows start at 10, 40, 70, 90, 110, 130, 150 and 170, and totalHeight is 191.
		/// </summary>
		private void DrawPacked(Graphics gfx, bool enableBorder, float zoom, bool showLabel, XmlNode overlapStatusNode, ref float y)
		{
			DateTime firstMSUTC = default(DateTime), lastEndUTC = default(DateTime);
			float width = 0;
			float h = 15 * zoom;
			string xpath = "Instrument/MethodResource";
			DrawMethodResourceAndTimeGrid(gfx, enableBorder, zoom, showLabel, y, ref firstMSUTC, ref lastEndUTC, ref width, h, overlapStatusNode, xpath);
			if (width > 0)
				totalWidth = Convert.ToInt32(width) + 1;
			y += h;
			xpath = "PAL/MethodResource";
			DrawMethodResourceAndTimeGrid(gfx, enableBorder, zoom, showLabel, y, ref firstMSUTC, ref lastEndUTC, ref width, h, overlapStatusNode, xpath);
			if (width > 0)
				totalWidth = Convert.ToInt32(width) + 1;
			for (int i = 1; i <= 6; i++)
			{
				y += h;
				// The height changes after y += h, so the first resource row starts a full 15 ×
				// zoom below the PAL row.
				h = 10 * zoom;
				xpath = "Resource/MethodResource[@ResourceIndex=\"" + i + "\"]";
				DrawMethodResourceAndTimeGrid(gfx, enableBorder, zoom, showLabel, y, ref firstMSUTC, ref lastEndUTC, ref width, h, overlapStatusNode, xpath);
			}
			if (width > 0)
				totalWidth = Convert.ToInt32(width) + 1;
			totalHeight = Convert.ToInt32(y + h) + 1;
			DrawNow(gfx, firstMSUTC, zoom);
		}

		/// <summary>
		/// Draws nothing for an empty group. The first non-empty group sets firstMSUTC, lastEndUTC
		/// and width through the ref parameters and adds the time grid; default(DateTime) marks
		/// them as not yet set, so later groups reuse that span.
		/// </summary>
		private void DrawMethodResourceAndTimeGrid(Graphics gfx, bool enableBorder, float zoom, bool showLabel, float y, ref DateTime firstMSUTC, ref DateTime lastEndUTC, ref float width, float h, XmlNode overlapStatusNode, string xpath)
		{
			XmlNodeList nl = overlapStatusNode.SelectNodes(xpath);
			if (nl != null && nl.Count > 0)
			{
				if (firstMSUTC == default(DateTime))
				{
					CalculateAndDrawTimeGrid(gfx, zoom, ref firstMSUTC, ref lastEndUTC, ref width, nl);
				}
				foreach (XmlNode node in nl)
				{
					DrawMethodResource(gfx, firstMSUTC, y, h, enableBorder, node, zoom, showLabel);
				}
			}
		}

		private void CalculateAndDrawTimeGrid(Graphics gfx, float zoom, ref DateTime firstMSUTC, ref DateTime lastEndUTC, ref float width, XmlNodeList nl)
		{
			XmlNode node = nl.Item(0);
			firstMSUTC = XmlConvert.ToDateTime(node.Attributes.GetNamedItem("MethodStartUTC").Value, XmlDateTimeSerializationMode.Utc);
			XmlNode lastNode = nl.Item(nl.Count - 1);
			lastEndUTC = XmlConvert.ToDateTime(lastNode.Attributes.GetNamedItem("EndUTC").Value, XmlDateTimeSerializationMode.Utc);
			TimeSpan s = lastEndUTC.Subtract(firstMSUTC);
			width = Convert.ToSingle(s.TotalSeconds) * zoom;
			DrawTimeGrid(gfx, width, zoom, firstMSUTC);
		}

		/// <summary>
		/// Draws straight onto gfx rather than queuing, so entries painted later in DrawPaintList
		/// cover it. A time inside the width gives a yellow line at its offset; for example, 30 s
		/// after firstMSUTC at zoom 2 is x = 60. A time before the start or at or past totalWidth
		/// gives a red line at x = 0.
		/// </summary>
		private void DrawNow(Graphics gfx, DateTime firstMSUTC, float zoom)
		{
			if (showCurrentTime)
			{
				DateTime now = DateTime.Now;
				TimeSpan t = now.ToUniversalTime().Subtract(firstMSUTC);
				float w = Convert.ToSingle(t.TotalSeconds) * zoom;
				if (w > 0 && w < totalWidth)
				{
					PointF pf1 = new PointF(w, 0);
					PointF pf2 = new PointF(w, totalHeight);
					using (Pen pen = new Pen(Color.Yellow))
						gfx.DrawLine(pen, pf1, pf2);
				}
				else
				{
					w = 0;
					PointF pf1 = new PointF(w, 0);
					PointF pf2 = new PointF(w, totalHeight);
					using (Pen pen = new Pen(Color.Red))
						gfx.DrawLine(pen, pf1, pf2);
				}
			}
		}

		private void DrawMethodResource(Graphics gfx, DateTime firstMSUTC, float y, float h, bool enableBorder, XmlNode node, float zoom, bool showLabel)
		{
			string label = node.Attributes.GetNamedItem("ID").Value;
			SolidBrush methodColor = GetMethodColor(label);
			paintObjects.Add(new PaintObject(gfx, firstMSUTC, y, h, enableBorder, node, zoom, showLabel, methodColor, label));
		}

		/// <summary>
		/// Keeps a single time grid at index 0 so it is painted before the entries. A grid already
		/// there is replaced only when totalHeight or totalWidth has grown past the size it was
		/// built with. The sizes used are the totals as they stand now, set by an earlier block or
		/// the previous paint.
		/// </summary>
		private void DrawTimeGrid(Graphics gfx, float width, float zoom, DateTime start)
		{
			if (paintObjects.Count > 0)
			{
				PaintObject pobj = paintObjects[0];
				if (pobj.Type == PaintObject.DrawType.TimeGrid)
				{
					if (totalHeight > pobj.TotalHeight || totalWidth > pobj.TotalWidth)
					{
						paintObjects.Remove(pobj);
						paintObjects.Insert(0, new PaintObject(gfx, width, totalWidth, totalHeight, zoom, start));
					}
				}
				else
				{
					paintObjects.Insert(0, new PaintObject(gfx, width, totalWidth, totalHeight, zoom, start));
				}
			}
			else
			{
				paintObjects.Add(new PaintObject(gfx, width, totalWidth, totalHeight, zoom, start));
			}
		}

		/// <summary>
		/// Returns a new SolidBrush on each call. A new ID takes the next of the three palette
		/// colours, so the fourth distinct ID gets LightSalmon again and different IDs can share a
		/// colour.
		/// </summary>
		private SolidBrush GetMethodColor(string label)
		{
			SolidBrush sb;
			ColorManager cm = colorList.Find(delegate(ColorManager clMgr)
			{
				return clMgr.Name == label;
			});
			if (cm != null)
			{
				sb = new SolidBrush(cm.Color);
			}
			else
			{
				cm = new ColorManager(label, colors[colorIterator]);
				colorList.Add(cm);
				colorIterator++;
				if (colorIterator > colors.GetUpperBound(0))
				{
					colorIterator = 0;
				}
				sb = new SolidBrush(cm.Color);
			}
			return sb;
		}

		private class ColorManager
		{
			private readonly string name;
			private readonly Color color;

			public ColorManager(string name, Color color)
			{
				this.name = name;
				this.color = color;
			}

			public string Name
			{
				get { return name; }
			}

			public Color Color
			{
				get { return color; }
			}
		}
		#region Component Designer support

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// The timer is not held by components, so it is disposed here separately.
				timer.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
