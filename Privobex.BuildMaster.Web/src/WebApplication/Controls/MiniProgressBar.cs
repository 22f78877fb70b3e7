/*
 * Renders a compact progress bar: a text div holding the caller's content sits above a bar div
 * with one colored band per entry in Bands. Each MiniProgressBarBand normalizes its input to an
 * integer percentage from 0 to 100 and a color without a leading '#'. Initialize turns these into
 * inline width and background-color styles. Bands must be filled before Initialize runs, since the
 * bands are read only then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class MiniProgressBar : Div
    {
        public MiniProgressBar(params object[] content)
        {
            this.Class = "mini-progress-bar-container";
            this.Bands = new List<MiniProgressBarBand>(16);
            this.Content = content;
        }

        public IList<MiniProgressBarBand> Bands { get; }
        public object Content { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            this.Controls.Add(
                new Div(this.Content ?? string.Empty)
                {
                    Class = "text"
                },
                new Div(
                    this.Bands.Select(b => new Div(Environment.NewLine)
                    {
                        Class = "band",
                        Style = $"background-color: #{b.Color}; width: {b.Percentage}%;"
                    })
                )
                {
                    Class = "mini-progress-bar"
                }
            );
        }
    }
    internal sealed class MiniProgressBarBand
    {
        /// <summary>
        /// Integer division truncates, so amount 3 of total 8 gives 300 / 8 = 37. A zero total
        /// yields 0 instead of dividing by zero.
        /// </summary>
        public MiniProgressBarBand(int amount, int total, string color)
            :this(total == 0 ? 0 : (amount * 100) / total, color)
        {
        }
        /// <summary>
        /// Expects a fraction, not a percent: 0.255 becomes 25 after truncation, and anything above
        /// 1.0 fails the range check.
        /// </summary>
        public MiniProgressBarBand(double percentage, string color)
            : this((int)(percentage * 100), color)
        {
        }
        public MiniProgressBarBand(int percentage, string color)
        {
            if (percentage < 0 || percentage > 100)
                throw new ArgumentOutOfRangeException(nameof(percentage));
            if (string.IsNullOrWhiteSpace(color))
                throw new ArgumentNullException(nameof(color));

            this.Percentage = percentage;
            // The '#' is stripped because Initialize prefixes its own when building the style.
            this.Color = color.TrimStart('#');
        }

        public int Percentage { get;}
        public string Color { get; }
    }
}
