/*
 * Keeps one highlight presentation per flight line ID on the map, adding it in AddLine and
 * removing and disposing it in RemoveLine; both methods ignore null lines.
 */
using SolviZa;
using VelvaTo.FlightManagement.Helpers;
using System.Collections.Generic;

namespace iXProcess.MapManagement.Viewports.FlightLineModel
{
    class HighlightFlightLinesLayer : PresentationLayer2D
    {
        /// <summary>
        /// Keyed by line ID, so at most one highlight exists per line.
        /// </summary>
        private Dictionary<FlightLineId, HighlightFlightLinePresentation> _highlightFlightLines;

        public HighlightFlightLinesLayer()
        {
            _highlightFlightLines = new Dictionary<FlightLineId, HighlightFlightLinePresentation>();
            Visibility = true;
        }

        public void AddLine(FlightPlanUtils.FlightPlanAnalyzer.FlightLine line)
        {
            if (line == null)
            {
                return;
            }
            // A second AddLine with the same ID is ignored, even if its points differ.
            if (!_highlightFlightLines.ContainsKey(line.ID))
            {
                var hl = new HighlightFlightLinePresentation(line);
                base.add(hl);
                _highlightFlightLines.Add(line.ID, hl);
            }
        }

        public void RemoveLine(FlightPlanUtils.FlightPlanAnalyzer.FlightLine line)
        {
            if (line == null)
            {
                return;
            }
            if (_highlightFlightLines.ContainsKey(line.ID))
            {
                HighlightFlightLinePresentation presentation = _highlightFlightLines[line.ID];
                // The entry is detached from the layer and disposed before its key is removed.
                if (presentation != null)
                {
                    base.remove(presentation);
                    presentation.Dispose();
                    _highlightFlightLines.Remove(line.ID);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            _highlightFlightLines = null;
            base.Dispose(disposing);
        }
    }
}
