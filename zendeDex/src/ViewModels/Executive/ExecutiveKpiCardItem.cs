/*
 * Holds the display state of one KPI card. The key, label and percent flag are fixed at
 * construction. Four preformatted strings raise change notifications through SetProperty whenever
 * they are reassigned.
 */
namespace zendeDex.ViewModels.Executive
{
    public sealed class ExecutiveKpiCardItem : ViewModelBase
    {
        /// <summary>
        /// These defaults show a zero dollar value and the upward glyph with its brush until a
        /// caller assigns real values.
        /// </summary>
        private string _valueDisplay = "$0.00";
        private string _changeDisplay = "0.00%";
        private string _trendGlyph = "\u25B2";
        private string _trendBrush = "#2D6A4F";

        public ExecutiveKpiCardItem(string key, string label, bool isPercent = false)
        {
            Key = key;
            Label = label;
            IsPercent = isPercent;
        }

        public string Key { get; }

        public string Label { get; }

        /// <summary>
        /// IsPercent is only stored here; formatting ValueDisplay to match it is up to whoever sets
        /// that property.
        /// </summary>
        public bool IsPercent { get; }

        public string ValueDisplay
        {
            get => _valueDisplay;
            set => SetProperty(ref _valueDisplay, value);
        }

        public string ChangeDisplay
        {
            get => _changeDisplay;
            set => SetProperty(ref _changeDisplay, value);
        }

        public string TrendGlyph
        {
            get => _trendGlyph;
            set => SetProperty(ref _trendGlyph, value);
        }

        public string TrendBrush
        {
            get => _trendBrush;
            set => SetProperty(ref _trendBrush, value);
        }
    }
}
