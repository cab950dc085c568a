/*
 * Groups rows of a double[][] into clusters by density. Each row holds x, y and a time value at
 * indices 0, 1 and 2, and each point gets a label: a cluster number from 1 upward, or 0 for noise.
 * Compute visits the points in order and asks GetNeighbors for every other point whose
 * CalculateWeightedDistance is within epsilon. That distance adds the weighted planar distance to
 * the weighted absolute time difference. A point with enough neighbors starts a cluster, which
 * then grows breadth-first through a queue, and each neighbor search scans every point. The
 * scratch fields are instance state that is overwritten on every distance call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObvoNo.Model.Geo;

namespace ObvoNo.Model
{
    public class DBSCAN
    {
        /// <summary>
        /// Largest weighted distance at which two points still count as neighbors; the test in
        /// GetNeighbors is inclusive (&lt;=).
        /// </summary>
        private double _epsilon;
        /// <summary>
        /// Counts neighbors only, not the point itself, because GetNeighbors skips pointIdx.
        /// </summary>
        private int _minPoints;

        // For faster performance, redefined the weigthing as variables
        private double _spatialWeight;
        private double _temporalWeight;

        /// <summary>
        /// Scratch copies of the current pair's coordinates, rewritten by each
        /// CalculateWeightedDistance call; they hold no meaning between calls.
        /// </summary>
        private double _x1;
        private double _x2;
        private double _y1;
        private double _y2;
        private double _d1;
        private double _d2;

        private double _dx;
        private double _dy;

        /// <summary>
        /// Label for noise. Cluster ids start at 1 so they never equal it, and -1 marks a point not
        /// yet visited.
        /// </summary>
        private const int kNoise = 0;

        public DBSCAN(double epsilon, int minPoints, double spatialWeight, double temporalWeight)
        {
            _epsilon = epsilon;
            _minPoints = minPoints;

            _spatialWeight = spatialWeight;
            _temporalWeight = temporalWeight;
        }

        public int NoiseID
        { 
            get
            { return kNoise; }
        }
        /// <summary>
        /// Empty data returns an empty array. Example with epsilon 1, minPoints 2, spatial weight
        /// 1, temporal weight 0 and points at x = 0, 1, 2, 10 on y = 0: point 0 has one neighbor,
        /// so it is noise. Point 1 has two neighbors and starts cluster 1. Its queue relabels point
        /// 0 as a border point and labels point 2, whose single neighbor does not expand further.
        /// Point 3 is noise. The result is [1,1,1,0].
        /// </summary>
        public int[] Compute(double[][] data)
        {
            int[] labels = new int[data.Length];
            Array.Fill(labels, -1); // Initialize all points as unclassified

            int clusterId = 0;

            for (int i = 0; i < data.Length; i++)
            {
                // Noise points (label 0) are skipped here as well; only a later cluster's
                // expansion can relabel them.
                if (labels[i] != -1) continue; // Skip already processed points

                var neighbors = GetNeighbors(data, i);
                if (neighbors.Count < _minPoints)
                {
                    labels[i] = kNoise; // Mark as noise
                    continue;
                }

                clusterId++;
                labels[i] = clusterId;

                Queue<int> queue = new Queue<int>(neighbors);

                while (queue.Count > 0)
                {
                    int neighbor = queue.Dequeue();

                    // A noise point reached by expansion becomes a border point. Its label is now
                    // clusterId, not -1, so the next check does not expand it.
                    if (labels[neighbor] == kNoise)
                    {
                        labels[neighbor] = clusterId;
                    }

                    // Only unvisited points get their own neighborhood computed, and only core
                    // points, those with at least minPoints neighbors, extend the queue.
                    if (labels[neighbor] == -1)
                    {
                        labels[neighbor] = clusterId;

                        var neighborPoints = GetNeighbors(data, neighbor);
                        if (neighborPoints.Count >= _minPoints)
                        {
                            foreach (var newNeighbor in neighborPoints)
                            {
                                // Contains scans the queue linearly and only blocks duplicates
                                // still waiting. An index that was already dequeued can be
                                // enqueued again, but it is then ignored because it already has a
                                // label.
                                if (!queue.Contains(newNeighbor))
                                {
                                    queue.Enqueue(newNeighbor);
                                }
                            }
                        }
                    }
                }
            }

            return labels; // Returns cluster assignments
        }

        private List<int> GetNeighbors(double[][] data, int pointIdx)
        {
            List<int> neighbors = new List<int>();

            for (int i = 0; i < data.Length; i++)
            {
                if (i == pointIdx) continue;
                if (CalculateWeightedDistance(data[pointIdx], data[i]) <= _epsilon)
                {
                    neighbors.Add(i);
                }
            }

            return neighbors;
        }

        /// <summary>
        /// Example with spatial weight 1 and temporal weight 0.5 for (0,0,10) and (3,4,14): 1*5 +
        /// 0.5*4 = 7.
        /// </summary>
        private double CalculateWeightedDistance(double[] point1, double[] point2)
        {
            _x1 = point1[0];
            _x2 = point2[0];
            _y1 = point1[1];
            _y2 = point2[1];
            _d1 = point1[2];
            _d2 = point2[2];

            // Compute the Euclidean distance between latitude and longitude
            double euclideanDistance = EuclideanDistance(_x1, _y1, _x2, _y2);

            // Absolute difference between the times
            double timeDifference = Math.Abs(_d1 - _d2);

            // Apply weights
            return (_spatialWeight * euclideanDistance) + (_temporalWeight * timeDifference);
        }

        private double EuclideanDistance(double[] point1, double[] point2)
        {
            _dx = point1[0] - point2[0];
            _dy = point1[1] - point2[1];
            return Math.Sqrt(_dx * _dx + _dy * _dy);
        }

        private double EuclideanDistance(double x1, double y1, double x2, double y2)
        {
            double xDiff = x1 - x2;
            double yDiff = y1 - y2;
            return Math.Sqrt(xDiff * xDiff + yDiff * yDiff);
        }
    }
}
