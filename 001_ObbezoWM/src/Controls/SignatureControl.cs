/*
 * Saves and restores signature strokes as JSON line segments with integer coordinates in a fixed
 * 300 by 100 box. GetJson fits the bounding box of all points into that box with a 5-unit margin,
 * centers it on the axis with spare room, simplifies each stroke and writes consecutive point
 * pairs as segments. Populate scales that box uniformly into the control's current size and
 * centers it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using SignaturePad.Forms;
using Point = Xamarin.Forms.Point;

using Obbezo.WM.Classses;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.ViewModels;

using Xamarin.Forms;

namespace Obbezo.WM.Controls
{
	public class SignatureControl : SignaturePadView
	{
		public SignatureControl()
		{
		}

		public void Populate(string sigJson)
		{
			if (!string.IsNullOrEmpty(sigJson))
			{
				double width = this.Width, height = this.Height;
				if (Device.RuntimePlatform == Device.Android)
				{
					width = App.DisplayScaleFactor * this.Width;
					height = App.DisplayScaleFactor * this.Height;
				}

				var jsonList = JsonConvert.DeserializeObject<List<SignatureLine>>(sigJson);
				var scale_width = width / 300.0;
				var scale_height = height / 100.0;
				// The smaller ratio keeps the box's aspect; for example, a 600 by 100 area gives
				// scales 2 and 1, so overall 1 and xOffset (600 - 300) / 2 = 150.
				var overallScale = new [] { scale_width, scale_height }.Min();
				double xOffset = 0;
				double yOffset = 0;
				if (scale_width > overallScale)
				{
					xOffset = (width - 300.0 * overallScale) / 2;
				}
				if (scale_height > overallScale)
				{
					yOffset = (height - 100.0 * overallScale) / 2;
				}
				// Each segment becomes its own two-point stroke, so segments are not rejoined into
				// the original strokes.
				this.Strokes = jsonList.Select(c =>
				{
					return new List<Point>
					{ new Point(xOffset + c.lx * overallScale, yOffset + c.ly * overallScale),
						new Point(xOffset + c.mx * overallScale, yOffset + c.my * overallScale)};
				}).ToList();
			}
			else
			{
				this.Strokes = new List<List<Point>>();
			}
		}

		public static string GetJson(IEnumerable<IEnumerable<Point>> strokes)
		{
			// Populate treats the empty result as clearing the pad.
			if (strokes != null && strokes.Count() > 0)
			{
				var outlinePadding = 5.0; // The outer margin
				var width = 300.0 - 2 * outlinePadding;
				var height = 100.0 - 2 * outlinePadding;

				var allPointsX = strokes.SelectMany(c => c).Select(c => c.X);
				var allPointsY = strokes.SelectMany(c => c).Select(c => c.Y);
				var xCutoff = allPointsX.Min();
				var yCutoff = allPointsY.Min();
				var actualWidth = allPointsX.Max() - xCutoff;
				var actualHeight = allPointsY.Max() - yCutoff;
				var scale_width = width / actualWidth;
				var scale_height = height / actualHeight;
				// For example, bounds of 580 by 90 give scales 0.5 and 1, so overall 0.5 and
				// yOffset 5 + ((180 - 90) / 2) * 0.5 = 27.5, which centers the 45-unit height in
				// 90.
				var overallScale = new[] { scale_width, scale_height }.Min();
				double xOffset = outlinePadding;
				double yOffset = outlinePadding;
				if (scale_width > overallScale)
				{
					xOffset += ((width / overallScale - actualWidth) / 2) * overallScale;
				}
				if (scale_height > overallScale)
				{
					yOffset += ((height / overallScale - actualHeight) / 2) * overallScale;
                }

                List<SignatureLine> allJson = new List<SignatureLine>();
				foreach (var line in strokes)
				{
					const double MAX_SIMPLIFY = 2.0;
					var allPoints = PointSimplification.SimplifyArray(line.ToArray(), MAX_SIMPLIFY, false); 
					// Zip pairs each point with the next one, so n points give n - 1 segments and
					// a single-point stroke gives none.
					var lines = allPoints.Zip(allPoints.Skip(1), (first, second) =>
					{
						return new SignatureLine
						{
							lx = GetFinalValue(first.X, xCutoff, overallScale, xOffset),
							ly = GetFinalValue(first.Y, yCutoff, overallScale, yOffset),
							mx = GetFinalValue(second.X, xCutoff, overallScale, xOffset),
							my = GetFinalValue(second.Y, yCutoff, overallScale, yOffset)
						};
					});
					allJson.AddRange(lines);
				}
				return JsonConvert.SerializeObject(allJson);
			} else 
			{
				return "";
			}
		}

		public string GetJson()
		{
			return GetJson(this.Strokes);
		}

		private static int GetFinalValue(double origPoint, double cutOff, double scale, double afterOffset)
		{
			// The cast truncates toward zero.
			return (int)((origPoint - cutOff) * scale + afterOffset);
		}
	}
}
