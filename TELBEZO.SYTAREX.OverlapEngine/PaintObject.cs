/*
 * Paints one element of a timeline chart onto a GDI+ Graphics surface: a reservation bar, a
 * connector between two bars, or a grid of time lines. Each constructor fixes a DrawType and
 * stores only the fields that kind needs, and Paint later dispatches on that type to the matching
 * private drawing method. Horizontal positions are seconds after a reference instant multiplied by
 * the zoom factor, read from an XML node's BeginUTC and Duration attributes. Bars and connectors
 * share the same rounded-rectangle path builders and a translucent white gradient over the top 41%
 * of their height.
 */
namespace TELBEZO.SYTAREX.OverlapEngine
{
	internal class PaintObject
	{
		private readonly System.Drawing.Graphics gfx;
		private readonly System.DateTime firstMSUTC;
		private readonly float y;
		private readonly float h;
		private readonly bool enableBorder;
		private readonly System.Xml.XmlNode node;
		private readonly System.Xml.XmlNode firstNode;
		private readonly System.Xml.XmlNode secondNode;
		private readonly bool showLabel;

		private readonly System.DateTime gridStart;

		private readonly float totalHeight;
		private readonly float totalWidth;

		private readonly System.Drawing.SolidBrush brush;
		private readonly string label;

		/// <summary>
		/// Every constructor assigns zoom, so this 2.0 initializer is always replaced; zoom is
		/// pixels per second and also scales the label font size.
		/// </summary>
		private readonly float zoom = 2.0f;

		private readonly DrawType drawType;

		public DrawType Type
		{
			get
			{
				return this.drawType;
			}
		}

		/// <summary>
		/// The bar's width comes from the node's Duration. Brush is disposed during Paint, so a
		/// PaintObject built with it can be painted once, and the caller must not reuse the brush.
		/// </summary>
		public PaintObject(System.Drawing.Graphics Gfx, System.DateTime FirstMSUTC, float Y, float Height, bool EnableBorder, System.Xml.XmlNode Node, float Zoom, bool ShowLabel, System.Drawing.SolidBrush Brush, string Label)
		{
			this.drawType = DrawType.MethodResource;
			this.gfx = Gfx;
			this.firstMSUTC = FirstMSUTC;
			this.y = Y;
			this.h = Height;
			this.enableBorder = EnableBorder;
			this.node = Node;
			this.zoom = Zoom;
			this.showLabel = ShowLabel;
			this.label = Label;
			this.brush = Brush;
		}

		/// <summary>
		/// Connector constructor; node, brush and label stay null, so only DrawStackedConnect can
		/// use an object built here.
		/// </summary>
		public PaintObject(System.Drawing.Graphics Gfx, System.DateTime FirstMSUTC, float Y, float Height, float Zoom, System.Xml.XmlNode FirstNode, System.Xml.XmlNode SecondNode)
		{
			this.drawType = DrawType.MethodResourceConnect;
			this.gfx = Gfx;
			this.firstMSUTC = FirstMSUTC;
			this.y = Y;
			this.h = Height;
			this.firstNode = FirstNode;
			this.secondNode = SecondNode;
			this.zoom = Zoom;
		}

		/// <summary>
		/// Width is kept in the y field and handed to DrawTimeGrid as its width argument; Start is
		/// the instant drawn at x = 0.
		/// </summary>
		public PaintObject(System.Drawing.Graphics Gfx, float Width, float TotalWidth, float TotalHeight, float Zoom, System.DateTime Start)
		{
			this.drawType = DrawType.TimeGrid;
			this.gfx = Gfx;
			this.y = Width;
			this.totalWidth = TotalWidth;
			this.totalHeight = TotalHeight;
			this.zoom = Zoom;
			this.gridStart = Start;
		}

		public float TotalWidth
		{
			get
			{
				return this.totalWidth;
			}
		}

		public float TotalHeight
		{
			get
			{
				return this.totalHeight;
			}
		}

		/// <summary>
		/// Uses only the stored fields, so the Graphics given at construction must still be usable
		/// when Paint runs.
		/// </summary>
		public void Paint()
		{
			switch (this.drawType)
			{
				case DrawType.MethodResource:
					this.DrawMethodResource(gfx, firstMSUTC, y, h, enableBorder, node, zoom, showLabel, brush, label);
					break;
				case DrawType.MethodResourceConnect:
					this.DrawStackedConnect(gfx, firstMSUTC, y, h, zoom, firstNode, secondNode);
					break;
				case DrawType.TimeGrid:
					this.DrawTimeGrid(gfx, y, totalWidth, totalHeight, zoom, gridStart);
					break;
			}
		}
		private void DrawMethodResource(System.Drawing.Graphics gfx, System.DateTime firstMSUTC, float y, float h, bool enableBorder, System.Xml.XmlNode node, float zoom, bool showLabel, System.Drawing.SolidBrush brush, string label)
		{
			// Example: BeginUTC 12.5 s after firstMSUTC with zoom 2 gives x = 25, and a Duration
			// of 3 gives w = 6; a BeginUTC before firstMSUTC gives a negative x.
			System.DateTime utc = System.Xml.XmlConvert.ToDateTime(node.Attributes.GetNamedItem("BeginUTC").Value, System.Xml.XmlDateTimeSerializationMode.Utc);
			System.TimeSpan span = utc.Subtract(firstMSUTC);
			float x = System.Convert.ToSingle(span.TotalSeconds) * zoom;
			float w = System.Xml.XmlConvert.ToSingle(node.Attributes.GetNamedItem("Duration").Value) * zoom;

			System.Drawing.RectangleF rect = new System.Drawing.RectangleF(x, y, w, h);
			// The top 41% of the bar receives the gloss gradient.
			System.Drawing.RectangleF rectHalf = new System.Drawing.RectangleF(x, y, w, h * 0.41f);

			using (System.Drawing.Drawing2D.GraphicsPath path = this.CreateRoundRectangle(rect, 4))
			{
				// Alpha is forced to 255, so the bar is opaque whatever alpha the caller's brush
				// has.
				using (System.Drawing.Brush fillBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, brush.Color)))
				{
					gfx.FillPath(fillBrush, path);
				}
			}

			using (System.Drawing.Drawing2D.GraphicsPath path = this.CreateTopRoundRectangle(rectHalf, 4))
			{
				System.Drawing.Color gradientColor = System.Drawing.Color.White;
				using (System.Drawing.Brush fillBrush2 = new System.Drawing.Drawing2D.LinearGradientBrush(rectHalf, System.Drawing.Color.FromArgb(153, gradientColor), System.Drawing.Color.FromArgb(51, gradientColor), System.Drawing.Drawing2D.LinearGradientMode.Vertical))
				{
					gfx.FillPath(fillBrush2, path);
				}
			}

			brush.Dispose();

			// The appended index changes only the parameter, not the label field; label "A" with
			// ResourceIndex "3" is drawn as "A Index: 3".
			if (showLabel == true)
			{
				System.Xml.XmlNode resIdx = node.Attributes.GetNamedItem("ResourceIndex");
				if (resIdx != null)
				{
					string resIdxVal = resIdx.Value;
					label += " Index: " + resIdxVal;
				}

				using (System.Drawing.StringFormat stringFormat = new System.Drawing.StringFormat())
				using (System.Drawing.Font font = new System.Drawing.Font("Arial", 5 * this.zoom))
				{
					stringFormat.Alignment = System.Drawing.StringAlignment.Center;
					stringFormat.LineAlignment = System.Drawing.StringAlignment.Center;
					// The text is centred on the bar's midpoint, (x + w/2, y + h/2).
					gfx.DrawString(label, font, System.Drawing.Brushes.White, x + (w / 2), y + (h / 2), stringFormat);
				}
			}
		}

		private void DrawStackedConnect(System.Drawing.Graphics gfx, System.DateTime firstMSUTC, float y, float h, float zoom, System.Xml.XmlNode first, System.Xml.XmlNode second)
		{
			System.DateTime utc = System.Xml.XmlConvert.ToDateTime(first.Attributes.GetNamedItem("BeginUTC").Value, System.Xml.XmlDateTimeSerializationMode.Utc);
			System.TimeSpan span = utc.Subtract(firstMSUTC);
			float firstx = System.Convert.ToSingle(span.TotalSeconds) * zoom;
			float firstw = System.Xml.XmlConvert.ToSingle(first.Attributes.GetNamedItem("Duration").Value) * zoom;
			// The connector runs from where the first reservation ends to where the second begins.
			// Its width is zero when they touch and negative when they overlap.
			float wStart = firstx + firstw;
			utc = System.Xml.XmlConvert.ToDateTime(second.Attributes.GetNamedItem("BeginUTC").Value, System.Xml.XmlDateTimeSerializationMode.Utc);
			span = utc.Subtract(firstMSUTC);
			float secondx = System.Convert.ToSingle(span.TotalSeconds) * zoom;
			// Example: first begins at 10 s and lasts 5 s, second begins at 20 s, zoom 2: wStart =
			// 30, secondx = 40, so the connector is 20 wide.
			System.Drawing.RectangleF rect = new System.Drawing.RectangleF(wStart, y, secondx - (wStart), h);
			System.Drawing.RectangleF rectHalf = new System.Drawing.RectangleF(wStart, y, (secondx - (wStart)), h * 0.41f);

			using (System.Drawing.Drawing2D.GraphicsPath path = this.CreateRoundRectangle(rect, 4))
			{
				// Color.Transparent carries white RGB, so alpha 20 gives a faint white fill.
				using (System.Drawing.Brush fillBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(20, System.Drawing.Color.Transparent)))
				{
					gfx.FillPath(fillBrush, path);
				}
			}

			// Reservations that touch leave no width for the gloss, which a gradient cannot fill.
			if (rectHalf.Width == 0)
				return;

			using (System.Drawing.Drawing2D.GraphicsPath path = this.CreateTopRoundRectangle(rectHalf, 4))
			{
				System.Drawing.Color gradientColor = System.Drawing.Color.White;
				using (System.Drawing.Brush fillBrush2 = new System.Drawing.Drawing2D.LinearGradientBrush(rectHalf, System.Drawing.Color.FromArgb(128, gradientColor), System.Drawing.Color.FromArgb(42, gradientColor), System.Drawing.Drawing2D.LinearGradientMode.Vertical))
				{
					gfx.FillPath(fillBrush2, path);
				}
			}
		}


		/// <summary>
		/// Rounds only the two top corners and keeps the bottom square, so the gloss follows the
		/// bar's rounded top and ends flat partway down. d is the arc diameter: radius 4 gives d =
		/// 8.
		/// </summary>
		private System.Drawing.Drawing2D.GraphicsPath CreateTopRoundRectangle(System.Drawing.RectangleF rectangle, int radius)
		{
			System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
			float l = rectangle.Left;
			float t = rectangle.Top, w = rectangle.Width, h = rectangle.Height;
			float d = radius << 1;

			path.AddArc(l, t, d, d, 180, 90);
			path.AddLine(l + radius, t, l + w - radius, t);
			path.AddArc(l + w - d, t, d, d, 270, 90);
			path.AddLine(l + w, t + radius, l + w, t + h);
			path.AddLine(l + w, t + h, l, t + h);
			path.AddLine(l, t + h, l, t + radius);
			path.CloseFigure();
			return path;
		}

		/// <summary>
		/// Traces all four corners clockwise from the top-left arc, joining each pair of arcs with
		/// a straight edge.
		/// </summary>
		private System.Drawing.Drawing2D.GraphicsPath CreateRoundRectangle(System.Drawing.RectangleF rectangle, int radius)
		{
			System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
			float l = rectangle.Left;
			float t = rectangle.Top, w = rectangle.Width, h = rectangle.Height;
			float d = radius << 1;

			path.AddArc(l, t, d, d, 180, 90);
			path.AddLine(l + radius, t, l + w - radius, t);
			path.AddArc(l + w - d, t, d, d, 270, 90);
			path.AddLine(l + w, t + radius, l + w, t + h - radius);
			path.AddArc(l + w - d, t + h - d, d, d, 0, 90);
			path.AddLine(l + w - radius, t + h, l + radius, t + h);
			path.AddArc(l, t + h - d, d, d, 90, 90);
			path.AddLine(l, t + h - radius, l, t + radius);
			path.CloseFigure();
			return path;
		}

		/// <summary>
		/// Vertical lines mark every 10 seconds, aligned to wall-clock multiples of ten seconds
		/// rather than to the start instant.
		/// </summary>
		private void DrawTimeGrid(System.Drawing.Graphics gfx, float width, float totalWidth, float totalHeight, float zoom, System.DateTime start)
		{
			float[] longDash = { 1, 3 };
			float[] shortDash = { 3, 3 };

			System.DateTime startDate = new System.DateTime();

			int offset = 0;

			// Finds the seconds from start to the next second value divisible by 10; start at
			// 12:00:07 gives offset 3 and startDate 12:00:10. Ten consecutive seconds always
			// contain one such value.
			for (int i = 0; i < 10; i++)
			{
				startDate = start.Add(System.TimeSpan.FromSeconds(i));

				if (startDate.Second % 10 == 0)
				{
					offset = i;
					break;
				}
			}

			System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Brushes.DarkSlateGray);

			// i counts seconds from startDate in steps of 10 up to the span the width covers; zoom
			// 2 and totalWidth 200 give i = 0, 10, ... 100, eleven lines, each at x = (i + offset)
			// * zoom.
			for (float i = 0; i <= (totalWidth / zoom); i += 10)
			{
				float x = (i + offset) * zoom;

				// startDate is aligned and i steps by 10, so the second value is always 0, 10, 20,
				// 30, 40 or 50: whole minutes get the {3,3} dash and a time label, the others the
				// {1,3} dash.
				switch (startDate.Add(System.TimeSpan.FromSeconds(i)).Second)
				{
					case 0:
						pen.DashPattern = shortDash;
						gfx.DrawLine(pen, x, 0, x, totalHeight);
						System.Drawing.StringFormat formatter = new System.Drawing.StringFormat();
						formatter.Alignment = System.Drawing.StringAlignment.Far;
						formatter.LineAlignment = System.Drawing.StringAlignment.Center;
						formatter.FormatFlags = System.Drawing.StringFormatFlags.DirectionVertical;

						using (System.Drawing.Font font = new System.Drawing.Font("Arial", 5 * this.zoom))
							gfx.DrawString(startDate.Add(System.TimeSpan.FromSeconds(i)).ToLocalTime().ToLongTimeString(), font, System.Drawing.Brushes.White, x, totalHeight, formatter);
						formatter.Dispose();
						break;
					case 10:
					case 20:
					case 30:
					case 40:
					case 50:
						pen.DashPattern = longDash;
						gfx.DrawLine(pen, x, 0, x, totalHeight);
						break;
				}
			}

			pen.Dispose();
		}

		/// <summary>
		/// Chosen by the constructor used, and selects the branch Paint takes.
		/// </summary>
		public enum DrawType
		{
			MethodResource,
			MethodResourceConnect,
			TimeGrid
		}
	}

	internal enum DrawMode
	{
		Packed,
		Stacked
	}
}
