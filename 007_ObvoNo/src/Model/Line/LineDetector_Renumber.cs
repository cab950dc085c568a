/*
 * Renumbers lines in place, folding partner lines onto shared numbers with rising pass values and
 * then closing gaps so numbers run from 1.
 */
using VelvaTo.Utils;
using ObvoNo.Model.Geo;

namespace ObvoNo.Model.Line;

public partial class LineDetector
{
    private void ReassignLineNumberingForMultiPassLines(List<DetectedLine> lines)
    {
        var passCounter = new Dictionary<int, int>();
        foreach (var line in lines)
        {
            passCounter[line.Number] = line.Pass;
        }

        foreach (var line in lines)
        {
            foreach (var partnerNum in (line.PassPartners.Concat(line.TerminalPartners)).OrderBy(p => p).ToList())
            {
                if (line.Number > partnerNum)
                {
                    passCounter.TryGetValue(partnerNum, out int existingPass);
                    line.Number = partnerNum;
                    line.Pass = ++existingPass;
                    passCounter[line.Number] = existingPass;
                    foreach (var point in line.Points)
                    {
                        point.LineNumber = partnerNum;
                        point.Pass = existingPass;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps the distinct numbers in order to 1..n: 1, 2, 4, 7 become 1, 2, 3, 4. Passes are left
    /// unchanged.
    /// </summary>
    private List<DetectedLine> ReassignLineNumberingForContiguousAscent(List<DetectedLine> lines)
    {
        lines = lines.OrderBy(l => l.Number).ToList();

        var mapping = lines
            .Select(l => l.Number)
            .Distinct()
            .OrderBy(n => n)
            .Select((old, idx) => new { old, idx })
            .ToDictionary(x => x.old, x => x.idx + 1);

        foreach (var line in lines)
        {
            int newNum = mapping[line.Number];
            line.Number = newNum;
            foreach (var point in line.Points)
            {
                point.LineNumber = newNum;
            }
        }

        return lines;
    }
}
