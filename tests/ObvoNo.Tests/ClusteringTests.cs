/*
 * Runs DBSCAN on two tight groups of three points and one far point; the groups are labelled 1 and
 * 2 in input order and the lone point, as noise, is labelled 0.
 */
using ObvoNo.Model;

namespace ObvoNo.Tests;

public class ClusteringTests
{
    [Fact]
    public void Dbscan_finds_two_separated_groups_and_marks_a_lone_point_as_noise()
    {
        double[][] data =
        [
            [0.10, 0.10, 0.0], [0.11, 0.10, 0.0], [0.10, 0.11, 0.0],
            [0.90, 0.90, 0.0], [0.91, 0.90, 0.0], [0.90, 0.91, 0.0],
            [0.50, 0.10, 0.0],
        ];

        int[] labels = new DBSCAN(0.05, 2, 1.0, 1.0).Compute(data);

        Assert.Equal([1, 1, 1, 2, 2, 2, 0], labels);
    }
}
