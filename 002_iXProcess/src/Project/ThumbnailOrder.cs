/*
 * Builds image ordering requests and publishes them through the OnOrderImageOnMap event as a list
 * of image ids plus a lowercase order keyword. OnOrderImage, OnOrderLine and OnOrderAllLines sort
 * images by a key built from their position in the line and their camera configuration name, then
 * hand the id list to OnOrder, which maps the Order value to the keyword. OnOrderImage orders
 * everything given, OnOrderLine one line with an optional direction, and OnOrderAllLines raises
 * one Front request per line. OnBringLineTo forwards a caller-supplied id list unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iXProcess.Utils;
using DalveRix.Logging;
using P1WindowsFoundation.Window;

namespace iXProcess.Project
{
    static class ThumbnailOrder
    {
        /// <summary>
        /// Back also reverses the sort direction in OnOrderLine; the other values only choose the
        /// keyword passed to subscribers.
        /// </summary>
        public enum Order
        {
            Front,
            Back,
            Forward,
            Backward,
            Rank
        }

        /// <summary>
        /// Receives the ordered image ids and the keyword; with no subscriber, ordering requests
        /// are dropped without error.
        /// </summary>
        public static event Action<List<string>, string> OnOrderImageOnMap;


        /// <summary>
        /// Images from all lines are mixed here: the key ignores LineNo, so images sharing a
        /// position and slot in different lines share a key and all but the first are skipped with
        /// a warning.
        /// </summary>
        public static void OnOrderImage(List<ImageData> imageList, Order order)
        {
            var map = new SortedDictionary<int, string>();
            var orderedImageIds = new List<string>();

            foreach (var imageData in imageList)
            {
                // The key packs position and camera slot: position 3 with configuration R gives
                // 3*100+4 = 304, so images sort by position first and then by slot 1 to 8; slots
                // stay below 100, so positions never overlap. Names outside the list share slot 8,
                // and the L2/F, L1/L, R1/R and R2/A pairs each share a slot.
                var key = imageData.NoInLine*100;
                switch (imageData.Configuration.Name)
                {
                    case "L2":
                    case "F":
                        key += 1;
                        break;
                    case "L1":
                    case "L":
                        key += 2;
                        break;
                    case "ND":
                        key += 3;
                        break;
                    case "R1":
                    case "R":
                        key += 4;
                        break;
                    case "R2":
                    case "A":
                        key += 5;
                        break;
                    case "IL":
                        key += 6;
                        break;
                    case "IR":
                        key += 7;
                        break;
                    default:
                        key += 8;
                        break;
                }
                // The first image with a given key wins; later ones are logged and left out of the
                // request.
                if(map.ContainsKey(key) == false)
                {
                    map.Add(key, imageData.UniqueID);
                }
                else
                {
                    Logger.LogWarning($"More images at line {imageData.LineNo} position {imageData.NoInLine} than we can handle when ordering images");
                }
            }

            // SortedDictionary enumerates by key, so ids come out in ascending key order, for
            // example 101, 104, 201.
            foreach (var kvp in map.OrderBy(x => x.Key))
            {
                orderedImageIds.Add(kvp.Value);
            }


            OnOrder(orderedImageIds, order);

        }

        /// <summary>
        /// Only images whose LineNo equals lineNo are keyed; the busy cursor is held until the
        /// method returns.
        /// </summary>
        public static void OnOrderLine(List<ImageData> imageList, int lineNo, Order order, bool ascending = true)        {
            using var busyCursor = new UiBusyCursor();
            var map = new SortedDictionary<int, string>();
            var orderedImageIds = new List<string>();

            foreach (var imageData in imageList)
            {
                if (imageData.LineNo != lineNo)
                {
                    continue;
                }
                var key = imageData.NoInLine * 100;
                switch (imageData.Configuration.Name)
                {
                    case "L2":
                    case "F":
                        key += 1;
                        break;
                    case "L1":
                    case "L":
                        key += 2;
                        break;
                    case "ND":
                        key += 3;
                        break;
                    case "R1":
                    case "R":
                        key += 4;
                        break;
                    case "R2":
                    case "A":
                        key += 5;
                        break;
                    case "IL":
                        key += 6;
                        break;
                    case "IR":
                        key += 7;
                        break;
                    default:
                        key += 8;
                        break;
                }

                if (map.ContainsKey(key) == false)
                {
                    map.Add(key, imageData.UniqueID);
                }
                else
                {
                    Logger.LogWarning($"More images at line {imageData.LineNo} position {imageData.NoInLine} than we can handle when ordering images");
                }
            }

            // Back inverts the requested direction, so Back with ascending true sends ids highest
            // key first, and Back with ascending false sends them lowest key first.
            if(order == Order.Back)
            {
                ascending = ascending == false? true : false;
            }

            if (ascending == true)
            {
                foreach (var kvp in map.OrderBy(x => x.Key))
                {
                    orderedImageIds.Add(kvp.Value);
                }
            }
            else
            {
                foreach (var kvp in map.OrderByDescending(x => x.Key))
                {
                    orderedImageIds.Add(kvp.Value);
                }
            }

            
            // The original order value, not the direction, chooses the keyword sent.
            OnOrder(orderedImageIds, order);

        }


        /// <summary>
        /// Groups images by line and then by the same position and slot key within each line, so
        /// keys only need to be unique inside one line.
        /// </summary>
        public static void OnOrderAllLines(List<ImageData> imageList, bool ascending)
        {
            using var busyCursor = new UiBusyCursor();
            using var activity = new ScopedActivity("Order all lines");
            // The outer key is LineNo and the inner key the position and slot key; both
            // SortedLists enumerate in ascending key order.
            var ordered = new SortedList<int, SortedList<int, ImageData>>();
            foreach (var imageData in imageList)
            {
                SortedList<int,ImageData> lineMap;

                if(!ordered.ContainsKey(imageData.LineNo))
                {
                    lineMap = new SortedList<int, ImageData>();
                    ordered.Add(imageData.LineNo, lineMap);
                }
                else
                {
                    lineMap = ordered[imageData.LineNo];
                }

                var key = imageData.NoInLine * 100;
                switch (imageData.Configuration.Name)
                {
                    case "L2":
                    case "F":
                        key += 1;
                        break;
                    case "L1":
                    case "L":
                        key += 2;
                        break;
                    case "ND":
                        key += 3;
                        break;
                    case "R1":
                    case "R":
                        key += 4;
                        break;
                    case "R2":
                    case "A":
                        key += 5;
                        break;
                    case "IL":
                        key += 6;
                        break;
                    case "IR":
                        key += 7;
                        break;
                    default:
                        key += 8;
                        break;
                }

                if (lineMap.ContainsKey(key) == false)
                {
                    lineMap.Add(key, imageData);
                }
                else
                {
                    Logger.LogWarning(
                        $"More images at line {imageData.LineNo} position {imageData.NoInLine} than we can handle when ordering images");
                }
            }

            // Either branch raises one Front event per line; ascending sends lines and images
            // lowest key first, while descending reverses both levels.
            if (ascending)
            {
                foreach (var lineMap in ordered) // lowest line on top ( first )
                {
                    var orderedImageIds = new List<string>(); // line order ( lowest order first or highest order first )

                    foreach (var kvp in lineMap.Value)
                    {
                        orderedImageIds.Add(kvp.Value.UniqueID);
                    }

                    OnOrder(orderedImageIds, Order.Front);
                }
            }
            else
            {
                foreach (var kvp2 in ordered.OrderByDescending(k => k.Key))// highest line first ( last )
                {
                    var orderedImageIds = new List<string>(); // line order ( lowest order first or highest order first )
                    foreach (var kvp in kvp2.Value.OrderByDescending(k => k.Key))
                    {
                        orderedImageIds.Add(kvp.Value.UniqueID);
                    }
                    OnOrder(orderedImageIds, Order.Front);
                }
            }
        }


        /// <summary>
        /// Passes the ids through in the caller's order without sorting or filtering.
        /// </summary>
        public static void OnBringLineTo(List<string> imageIds, Order order)
        {
            OnOrder(imageIds, order);
        }

        /// <summary>
        /// Order values outside the five named members raise no event.
        /// </summary>
        static void OnOrder(List<string> imageIds, Order order)
        {
            switch (order)
            {
                case Order.Front:
                    OnOrderImageOnMap?.Invoke(imageIds, "front");
                    break;
                case Order.Back:
                    OnOrderImageOnMap?.Invoke(imageIds, "back");
                    break;
                case Order.Forward:
                    OnOrderImageOnMap?.Invoke(imageIds, "forward");
                    break;
                case Order.Backward:
                    OnOrderImageOnMap?.Invoke(imageIds, "backward");
                    break;
                case Order.Rank:
                    OnOrderImageOnMap?.Invoke(imageIds, "rank");
                    break;

            }
        }
    }
}
