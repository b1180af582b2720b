/*
 * Reads a chart part through open and close callbacks and writes it back as XML. OnBegin moves an
 * integer state held in lastCount as elements open, and calls MarkEmpty on the elements whose full
 * content OnEnd later reads through GetLastValue. OnEnd files that content in one of three places:
 * the ordered top-level chart children, the plot-area parts, or the ChartSeries created for the
 * open c:ser, which registers its c:f formulas with the SheetEngine through FormulaReference.
 * BuildXml must run after parsing. It replays the stored children in order, rebuilds the plot area
 * around the series, and asks the engine for each reference's formula text at write time.
 */
namespace QuadeRix {
    using System;

    internal sealed class ChartPart : SessionBase4{
        /// <summary>
        /// These constants name the numbers that lastCount takes: 0 outside c:chart, 1 in c:chart,
        /// 2 in c:plotArea, 3 directly in a c:ser, and 4 to 15 inside the series data elements and
        /// their references. OnBegin and OnEnd compare lastCount with the bare numbers, so a change
        /// to any value here must be made there too.
        /// </summary>
        private const int StateNone = 0;
        private const int StateChart = 1;
        private const int StatePlotArea = 2;
        private const int StateSeries = 3;
        private const int StateText = 4;
        private const int StateTextStrRef = 5;
        private const int StateCategory = 6;
        private const int StateCategoryMultiLevel = 7;
        private const int StateCategoryNumRef = 8;
        private const int StateCategoryStrRef = 9;
        private const int StateValue = 10;
        private const int StateXValue = 11;
        private const int StateXValueMultiLevel = 12;
        private const int StateXValueNumRef = 13;
        private const int StateXValueStrRef = 14;
        private const int StateYValue = 15;
        #region Fields (11) 

        /// <summary>
        /// Captured XML of the top-level chart children, kept parallel by index to
        /// chartData.AddedCells, which holds their element names. The c:plotArea slot holds null
        /// because BuildXml rebuilds that element instead of copying it.
        /// </summary>
        private ElementList elementXml;
        /// <summary>
        /// XML of each c:valAx closed while lastCount is 2, written by BuildXml in the order the
        /// axes closed.
        /// </summary>
        private ElementList valueAxes;
        /// <summary>
        /// XML of each c:catAx closed while lastCount is 2.
        /// </summary>
        private ElementList categoryAxes;
        /// <summary>
        /// XML of each c:serAx closed while lastCount is 2; BuildXml writes these after the
        /// c:dateAx entries held in pending.
        /// </summary>
        private ElementList seriesAxes;
        /// <summary>
        /// Captured c:printSettings, written after &lt;/c:chart&gt; and not replayed among the
        /// chart children.
        /// </summary>
        private string printSettings;
        /// <summary>
        /// The c:spPr closed in plot-area state 2, written last inside the rebuilt c:plotArea.
        /// </summary>
        private string plotAreaShapeProperties;
        /// <summary>
        /// XML of the chart-type element (c:barChart, c:lineChart and the rest). It is overwritten
        /// by each one that closes, and BuildXml splits it around its series.
        /// </summary>
        private string chartTypeXml;
        private string title;
        /// <summary>
        /// Captured c:lang, written between the c:chartSpace root and &lt;c:chart&gt;.
        /// </summary>
        private string languageXml;
        /// <summary>
        /// The series being parsed. It is created when c:ser opens and set to null when c:ser
        /// closes; the series-level branches of OnBegin and OnEnd call through it.
        /// </summary>
        private ChartSeries currentSeries;
        /// <summary>
        /// AddedCells holds the element names of the chart children, RemovedCells the finished
        /// ChartSeries objects, AddedNames the value given to SetSeriesName, and RemovedNames the
        /// captured c:dTable XML.
        /// </summary>
        private SheetEngine.RowStore.PendingChanges chartData;
        /// <summary>
        /// Current parser state, one of the numbers named by the State constants above.
        /// </summary>
        private int lastCount;
        /// <summary>
        /// XML of each c:dateAx closed while lastCount is 2.
        /// </summary>
        private ElementList pending;
        /// <summary>
        /// The c:layout captured in plot-area state 2, written first inside the rebuilt c:plotArea.
        /// </summary>
        private string lastText;
        /// <summary>
        /// Engine handed to every ChartSeries, which uses it to define chart formulas and later
        /// read their text back.
        /// </summary>
        private SheetEngine errorInfo;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Every list is created here so that BuildXml can count each one even when the parse met
        /// none of its elements, and so that OnEnd can add to chartData's lists from the first
        /// callback onward.
        /// </summary>
        public ChartPart(SheetEngine engine)
        { 
            chartData = new SheetEngine.RowStore.PendingChanges();
            lastCount = 0;
			chartData.AddedCells = new ElementList();
			elementXml = new ElementList();
			chartData.RemovedCells = new ElementList();
			valueAxes = new ElementList();
			categoryAxes = new ElementList();
			pending = new ElementList();
			seriesAxes = new ElementList();
			errorInfo = engine;
        }

        #endregion Constructors 

        #region Accessors (4) 

        /// <summary>
        /// The value is kept in chartData.AddedNames, and GetSeriesName reads it back from there.
        /// </summary>
        public void SetSeriesName(string value)
        { 
            chartData.AddedNames = value;
        }

        public string GetSeriesName()
        { 
            return chartData.AddedNames;
        }

        /// <summary>
        /// The title is kept in a field of its own; the c:title element XML is stored separately,
        /// with the other chart children.
        /// </summary>
        public void SetTitle(string value)
        { 
            title = value;
        }

        public string GetTitle()
        { 
            return title;
        }

        #endregion Accessors 

        #region Methods (3) 

        /// <summary>
        /// Builds the part in a fixed order: XML declaration, the c:chartSpace root declaring the
        /// a, c and r prefixes, the language element, the c:chart children, then print settings. It
        /// reads only what OnEnd stored, so it must be called after parsing; with nothing stored it
        /// yields an empty c:chart inside the root.
        /// </summary>
        public string BuildXml()
        { 
            TextBuffer3 u = new TextBuffer3();
            u.AppendString("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
            u.AppendString("<c:chartSpace xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" " + "xmlns:c=\"http://schemas.openxmlformats.org/drawingml/2006/chart\" xmlns:r=\"" + "http://schemas.openxmlformats.org/officeDocument/2006/relationships\">");
            int z, aa;
            object ac;
            if (!EncodingHelper.IsNullOrEmpty(languageXml))
            { 
                u.AppendString(languageXml);
            } 
            u.AppendString("<c:chart>");
            // Element names come in the order their elements closed, and elementXml holds the
            // matching XML at the same index z; this holds because OnEnd adds to both lists
            // together.
            for (z = 0; z < chartData.AddedCells.GetCount(); z++)
            { 
                // The plot area is rebuilt from its stored parts instead of being copied, so each
                // series can be written with the formula text the engine holds now.
                if (chartData.AddedCells.GetItem(z).Equals("c:plotArea"))
                { 
                    u.AppendString("<c:plotArea>");
                    if (!EncodingHelper.IsNullOrEmpty(lastText))
                    { 
                        u.AppendString(lastText);
                    } 
                    if (!EncodingHelper.IsNullOrEmpty(chartTypeXml))
                    { 
                        // The chart-type XML is written up to its first <c:ser>, the series are
                        // inserted, and then the rest after the last </c:ser> follows. Example:
                        // "<c:barChart><c:barDir/><c:ser>…</c:ser><c:axId/></c:barChart>" gives
                        // the head "<c:barChart><c:barDir/>" and the tail
                        // "<c:axId/></c:barChart>". The stored XML must contain both tags, because
                        // IndexOf returning -1 makes the Substring calls throw.
                        u.AppendString(chartTypeXml.Substring(0, chartTypeXml.IndexOf("<c:ser>")));
                        // Series are written in the order their c:ser elements closed, each one
                        // through ChartSeries.WriteSeries.
                        for (aa = 0; aa < chartData.RemovedCells.GetCount(); aa++)
                        { 
                            ac = chartData.RemovedCells.GetItem(aa);
                            (ac as ChartSeries).WriteSeries(u);
                        }
                        // The 8 is the length of "</c:ser>", so the tail starts just past the last
                        // series close tag and runs to the end of the string.
                        u.AppendString(chartTypeXml.Substring(chartTypeXml.LastIndexOf("</c:ser>") + 8, chartTypeXml.Length - chartTypeXml.LastIndexOf("</c:ser>") - 8));
                    }
                    // Axes are written by kind (value, category, date, then series axes), not in
                    // the order they appeared in the source.
                    if (valueAxes.GetCount() > 0)
                    { 
                        for (aa = 0; aa < valueAxes.GetCount(); aa++)
                        { 
                            u.AppendString((String)valueAxes.GetItem(aa));
                        }
                    }
                    if (categoryAxes.GetCount() > 0)
                    { 
                        for (aa = 0; aa < categoryAxes.GetCount(); aa++)
                        { 
                            u.AppendString((string)categoryAxes.GetItem(aa));
                        }
                    }
                    if (pending.GetCount() > 0)
                    { 
                        for (aa = 0; aa < pending.GetCount(); aa++)
                        { 
                            u.AppendString((String)pending.GetItem(aa));
                        }
                    }
                    if (seriesAxes.GetCount() > 0)
                    { 
                        for (aa = 0; aa < seriesAxes.GetCount(); aa++)
                        { 
                            u.AppendString((String)seriesAxes.GetItem(aa));
                        }
                    }
                    // RemovedNames holds the c:dTable XML captured in plot-area state.
                    if (!EncodingHelper.IsNullOrEmpty(chartData.RemovedNames))
                    { 
                        u.AppendString(chartData.RemovedNames);
                    }
                    if (!EncodingHelper.IsNullOrEmpty(plotAreaShapeProperties))
                    { 
                        u.AppendString(plotAreaShapeProperties);
                    }
                    u.AppendString("</c:plotArea>");
                    // Skips the elementXml lookup, whose entry at this index is the null
                    // placeholder.
                    continue;
                } 
                u.AppendString((string)elementXml.GetItem(z));
            }
            u.AppendString("</c:chart>");
            if (!EncodingHelper.IsNullOrEmpty(printSettings))
            { 
                u.AppendString(printSettings);
            } 
            u.AppendString("</c:chartSpace>");
            return u.ToText();
        }

        /// <summary>
        /// Tracks the parser state for an opening chart tag.
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="localName"></param>
        /// <param name="rawName"></param>
        /// <param name="isEmpty"></param>
        protected internal override void OnBegin(String uri, String localName, String rawName, bool isEmpty)
        { 
			// Top-level chart children are only marked for capture, and lastCount stays as it is.
			// OnEnd then stores their XML, except c:printSettings, which it keeps apart.
			if (localName.Equals("c:title") || localName.Equals("c:autoTitleDeleted") || localName.Equals("c:pivotFmts") || localName.Equals("c:view3D") || localName.Equals("c:floor") || localName.Equals("c:sideWall") || localName.Equals("c:backWall") || localName.Equals("c:legend") || localName.Equals("c:plotVisOnly") || localName.Equals("c:disBlanksAs") || localName.Equals("c:showDLblsOverMax") || localName.Equals("c:printSettings"))
            {
                MarkEmpty();
                return;
			}
			// Entering c:chart sets state 1.
			if (localName.Equals("c:chart"))
            { 
                lastCount = 1;
                return;
			}
			// Entering c:plotArea sets state 2. The axes, layout, data table and shape properties
			// are kept at close only while this state holds.
			if (localName.Equals("c:plotArea"))
            { 
                lastCount = 2;
                return;
			}
			// c:spPr also appears in the series list below, but this earlier test already catches
			// it; OnEnd decides from lastCount whether it belongs to the plot area or to a series.
			if (localName.Equals("c:layout") || localName.Equals("c:valAx") || localName.Equals("c:catAx") || localName.Equals("c:dateAx") || localName.Equals("c:serAx") || localName.Equals("c:dTable") || localName.Equals("c:spPr"))
            { 
                MarkEmpty();
                return;
			}
			// The whole chart-type element is captured, and OnEnd keeps it in chartTypeXml.
			if (localName.Equals("c:areaChart") || localName.Equals("c:area3DChart") || localName.Equals("c:lineChart") || localName.Equals("c:line3DChart") || localName.Equals("c:stockChart") || localName.Equals("c:radarChart") || localName.Equals("c:scatterChart") || localName.Equals("c:pieChart") || localName.Equals("c:pie3DChart") || localName.Equals("c:doughnutChart") || localName.Equals("c:barChart") || localName.Equals("c:bar3DChart") || localName.Equals("c:ofPieChart") || localName.Equals("c:surfaceChart") || localName.Equals("c:surface3DChart") || localName.Equals("c:bubbleChart"))
            {
                MarkEmpty();
                return;
			}
			// A new ChartSeries must exist before any of its parts open, because the c:tx, c:cat,
			// c:val, c:xVal and c:yVal branches call currentSeries without a null check.
			if (localName.Equals("c:ser"))
            { 
                lastCount = 3;
                currentSeries = new ChartSeries(errorInfo);
                return;
			}
			// Series parts are captured whole, and OnEnd passes their XML to the series setters
			// while lastCount is 3.
			if (localName.Equals("c:idx") || localName.Equals("c:order") || localName.Equals("c:spPr") || localName.Equals("c:marker") || localName.Equals("c:invertIfNegative") || localName.Equals("c:pictureOptions") || localName.Equals("c:explosion") || localName.Equals("c:dPt") || localName.Equals("c:dLbls") || localName.Equals("c:trending") || localName.Equals("c:errBars") || localName.Equals("c:smooth") || localName.Equals("c:shape") || localName.Equals("c:bubble") || localName.Equals("c:bubbleSize") || localName.Equals("c:bubble3D"))
            {
                MarkEmpty();
                return;
			}
			// Marks the series as having c:tx, which WriteSeries reads through values.IsReadOnly,
			// and enters state 4.
			if (localName.Equals("c:tx"))
            { 
                lastCount = 4;
                currentSeries.SetHasTx(true);
                return;
			}
			if (localName.Equals("c:cat"))
            { 
                lastCount = 6;
                currentSeries.SetHasCat(true);
                return;
			}
			if (localName.Equals("c:val"))
            { 
                lastCount = 10;
                currentSeries.SetHasVal(true);
                return;
			}
			if (localName.Equals("c:xVal"))
            { 
                lastCount = 11;
                currentSeries.SetHasXVal(true);
                return;
			}
			if (localName.Equals("c:yVal"))
            { 
                lastCount = 15;
                currentSeries.SetHasYVal(true);
                return;
			}
			// c:numRef moves the state only under c:cat (6 to 8) or c:xVal (11 to 13). Under c:val
			// (10) or c:yVal (15) the state stays put, so a later c:f is matched by 10 or 15 in
			// OnEnd. An unmatched case falls through to the remaining tests, which compare other
			// names and do nothing.
			if (localName.Equals("c:numRef"))
            { 
                if (lastCount == 6)
                { 
                    lastCount = 8;
                    return;
				} 
                if (lastCount == 11)
                { 
                    lastCount = 13;
                    return;
				} 
            } 
			// c:strRef moves 6 to 9 under c:cat, 11 to 14 under c:xVal, and 4 to 5 under c:tx.
			// OnEnd reverses each step.
			if (localName.Equals("c:strRef"))
            { 
                if (lastCount == 6)
                { 
                    lastCount = 9;
                    return;
				} 
                if (lastCount == 11)
                { 
                    lastCount = 14;
                    return;
				} 
                if (lastCount == 4)
                { 
                    lastCount = 5;
                    return;
				} 
            } 
			// c:multiLvlStrRef moves 6 to 7 under c:cat and 11 to 12 under c:xVal.
			if (localName.Equals("c:multiLvlStrRef"))
            { 
                if (lastCount == 6)
                { 
                    lastCount = 7;
                    return;
				} 
                if (lastCount == 11)
                { 
                    lastCount = 12;
                    return;
				} 
            } 
			// Values and literal blocks are captured whole. OnEnd routes them by the state they
			// close in.
			if (localName.Equals("c:v") || localName.Equals("c:numLit") || localName.Equals("c:strLit"))
            {
                MarkEmpty();
                return;
			}
			// The language element is captured, and OnEnd keeps it in languageXml.
			if (localName.Equals("c:lang"))
            {
                MarkEmpty();
                return;
			}
        }

        /// <summary>
        /// Stores the content of a closing chart tag and restores the parser state.
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="localName"></param>
        /// <param name="rawName"></param>
        /// <param name="isEmpty"></param>
        protected internal override void OnEnd(String uri, String localName, String rawName, bool isEmpty)
        { 
            // The name and the XML are appended together, which keeps AddedCells and elementXml at
            // the same length for BuildXml's indexed walk.
            if (localName.Equals("c:title") || localName.Equals("c:autoTitleDeleted") || localName.Equals("c:pivotFmts") || localName.Equals("c:view3D") || localName.Equals("c:floor") || localName.Equals("c:sideWall") || localName.Equals("c:backWall") || localName.Equals("c:legend") || localName.Equals("c:plotVisOnly") || localName.Equals("c:disBlanksAs") || localName.Equals("c:showDLblsOverMax"))
            { 
                chartData.AddedCells.Add(localName);
                elementXml.Add(this.GetLastValue());
            } 
            else 
            if (localName.Equals("c:printSettings"))
            { 
                printSettings = this.GetLastValue();
            } 
            else 
            if (localName.Equals("c:chart"))
            { 
                // Leaving c:chart returns to state 0.
                lastCount = 0;
            } 
            else 
            if (localName.Equals("c:plotArea"))
            { 
                // A name with a null XML entry records where the plot area sat among the chart
                // children, and the state returns to 1.
                chartData.AddedCells.Add(localName);
                elementXml.Add(null);
                lastCount = 1;
            } 
            else 
            if (localName.Equals("c:layout"))
            { 
                // A c:layout is kept only when it closes in state 2. The last one that qualifies
                // wins.
                if (lastCount == 2)
                { 
                    lastText = this.GetLastValue();
                } 
            } 
            else 
            if (localName.Equals("c:valAx"))
            { 
                if (lastCount == 2)
                { 
                    valueAxes.Add(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:catAx"))
            { 
                if (lastCount == 2)
                { 
                    categoryAxes.Add(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:dateAx"))
            { 
                if (lastCount == 2)
                { 
                    pending.Add(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:serAx"))
            { 
                if (lastCount == 2)
                { 
                    seriesAxes.Add(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:dTable"))
            { 
                if (lastCount == 2)
                { 
                    chartData.RemovedNames = this.GetLastValue();
                } 
            } 
            else 
            if (localName.Equals("c:spPr"))
            { 
                // The same element goes to the plot area in state 2 and to the current series in
                // state 3; in any other state it is dropped.
                if (lastCount == 2)
                { 
                    plotAreaShapeProperties = this.GetLastValue();
                } 
                else 
                if (lastCount == 3)
                { 
                    currentSeries.SetShapeProperties(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:areaChart") || localName.Equals("c:area3DChart") || localName.Equals("c:lineChart") || localName.Equals("c:line3DChart") || localName.Equals("c:stockChart") || localName.Equals("c:radarChart") || localName.Equals("c:scatterChart") || localName.Equals("c:pieChart") || localName.Equals("c:pie3DChart") || localName.Equals("c:doughnutChart") || localName.Equals("c:barChart") || localName.Equals("c:bar3DChart") || localName.Equals("c:ofPieChart") || localName.Equals("c:surfaceChart") || localName.Equals("c:surface3DChart") || localName.Equals("c:bubbleChart"))
            { 
                // Each chart-type element that closes replaces the previous one.
                chartTypeXml = this.GetLastValue();
            } 
            else 
            if (localName.Equals("c:ser"))
            { 
                // The finished series joins the list BuildXml writes, and the state returns to
                // plot-area level 2.
                chartData.RemovedCells.Add(currentSeries);
                currentSeries = null;
                lastCount = 2;
            } 
            else 
            if (localName.Equals("c:idx"))
            { 
                // This and the following series setters act only in state 3, directly under c:ser
                // and outside its data elements. Each setter keeps only the latest value, so a
                // second element of the same name replaces the first.
                if (lastCount == 3)
                { 
                    currentSeries.SetIndex(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:order"))
            { 
                if (lastCount == 3)
                { 
                    currentSeries.SetOrder(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:marker"))
            { 
                if (lastCount == 3)
                { 
                    currentSeries.SetMarker(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:invertIfNegative"))
            { 
                if (lastCount == 3)
                { 
                    currentSeries.SetInvertIfNegative(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:pictureOptions"))
            { 
                if (lastCount == 3)
                { 
                    currentSeries.SetPictureOptions(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:explosion"))
            { 
                if (lastCount == 3)
                { 
                    currentSeries.SetExplosion(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:dPt"))
            { 
                if (lastCount == 3)
                { 
                    currentSeries.SetDataPoint(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:dLbls"))
            { 
                if (lastCount == 3)
                { 
                    currentSeries.SetDataLabels(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:trendline"))
            { 
                if (lastCount == 3)
                { 
                    currentSeries.SetTrendline(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:errBars"))
            { 
                if (lastCount == 3)
                { 
                    currentSeries.SetErrorBars(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:smooth"))
            { 
                if (lastCount == 3)
                { 
                    currentSeries.SetSmooth(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:shape"))
            { 
                if (lastCount == 3)
                { 
                    currentSeries.SetShape(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:bubbleSize"))
            { 
                if (lastCount == 3)
                { 
                    currentSeries.SetBubbleSize(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:bubble3D"))
            { 
                if (lastCount == 3)
                { 
                    currentSeries.SetBubble3D(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:tx") || localName.Equals("c:cat") || localName.Equals("c:val") || localName.Equals("c:xVal") || localName.Equals("c:yVal"))
            { 
                // Leaving any series data element returns to state 3. Any nested reference state
                // must already have been undone by its own close tag.
                lastCount = 3;
            } 
            else 
            if (localName.Equals("c:numRef"))
            { 
                // Undoes the c:numRef step taken in OnBegin: 8 back to 6 and 13 back to 11. Under
                // c:val or c:yVal the state never moved, so nothing changes.
                if (lastCount == 8)
                { 
                    lastCount = 6;
                } 
                else 
                if (lastCount == 13)
                { 
                    lastCount = 11;
                } 
            } 
            else 
            if (localName.Equals("c:strRef"))
            { 
                // Undoes the c:strRef step: 9 to 6, 14 to 11, and 5 to 4.
                if (lastCount == 9)
                { 
                    lastCount = 6;
                } 
                else 
                if (lastCount == 14)
                { 
                    lastCount = 11;
                } 
                else 
                if (lastCount == 5)
                { 
                    lastCount = 4;
                } 

            } 
            else 
            if (localName.Equals("c:multiLvlStrRef"))
            { 
                // Undoes the c:multiLvlStrRef step: 7 to 6 and 12 to 11.
                if (lastCount == 7)
                { 
                    lastCount = 6;
                } 
                else 
                if (lastCount == 12)
                { 
                    lastCount = 11;
                } 
            } 
            else 
            if (localName.Equals("c:v"))
            { 
                // In state 4, c:v sits directly in c:tx outside any c:strRef. Its XML becomes the
                // series text value, which WriteSeries also uses to decide whether to write the
                // shape properties.
                if (lastCount == 4)
                { 
                    currentSeries.SetValue(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:numLit"))
            { 
                // A c:numLit is routed by state: 7 to SetNumLiteral, 10 and 13 to SetNumCache, and
                // 15 to SetYValues. In other states it is dropped.
                if (lastCount == 7)
                { 
                    currentSeries.SetNumLiteral(this.GetLastValue());
                } 
                else 
                if (lastCount == 10)
                { 
                    currentSeries.SetNumCache(this.GetLastValue());
                } 
                else 
                if (lastCount == 13)
                { 
                    currentSeries.SetNumCache(this.GetLastValue());
                } 
                else 
                if (lastCount == 15)
                { 
                    currentSeries.SetYValues(this.GetLastValue());
                } 

            } 
            else 
            if (localName.Equals("c:strLit"))
            { 
                // A c:strLit is routed by state: 9 to SetStrLiteral and 14 to SetXValueLabel.
                if (lastCount == 9)
                { 
                    currentSeries.SetStrLiteral(this.GetLastValue());
                } 
                else 
                if (lastCount == 14)
                { 
                    currentSeries.SetXValueLabel(this.GetLastValue());
                } 
            } 
            else 
            if (localName.Equals("c:f"))
            { 
                // The formula is read with GetLastText, not GetLastValue, and stored under a key
                // chosen by the state. Example: c:f inside c:cat/c:numRef closes in state 8 and is
                // registered as "catNumRef" with element name c:numRef; WriteSeries looks it up
                // under that key. A c:f in a state not listed is dropped.
                if (lastCount == 5)
                { 
                    currentSeries.AddReference("txStrRef", "c:strRef", GetLastText());
                } 
                else 
                if (lastCount == 7)
                { 
                    currentSeries.AddReference("catMulRef", "c:multiLvlStrRef", GetLastText());
                } 
                else 
                if (lastCount == 8)
                { 
                    currentSeries.AddReference("catNumRef", "c:numRef", GetLastText());
                } 
                else 
                if (lastCount == 9)
                { 
                    currentSeries.AddReference("catStrRef", "c:strRef", GetLastText());
                } 
                else 
                if (lastCount == 10)
                { 
                    currentSeries.AddReference("valNumRef", "c:numRef", GetLastText());
                } 
                else 
                if (lastCount == 12)
                { 
                    currentSeries.AddReference("xValMulRef", "c:multiLvlStrRef", GetLastText());
                } 
                else 
                if (lastCount == 13)
                { 
                    currentSeries.AddReference("xValNumRef", "c:numRef", GetLastText());
                } 
                else 
                if (lastCount == 14)
                { 
                    currentSeries.AddReference("xValStrRef", "c:strRef", GetLastText());
                } 
                else 
                if (lastCount == 15)
                { 
                    currentSeries.AddReference("yValNumRef", "c:numRef", GetLastText());
                } 
            } 
            else 
            if (localName.Equals("c:lang"))
            { 
                // The language element is written by BuildXml ahead of <c:chart>.
                languageXml = this.GetLastValue();
            } 
        }

        #endregion Methods 

        /// <summary>
        /// Holds one c:ser: its parts as raw XML strings, flags for which data elements appeared,
        /// and its formula references keyed by names such as "valNumRef". WriteSeries writes these
        /// back in a fixed order.
        /// </summary>
        internal sealed class ChartSeries {
            #region Fields (17) 

            /// <summary>
            /// Parts held in plain fields. The rest sit in properties of values, under the names
            /// those properties already have.
            /// </summary>
            private string marker;
            private string invertIfNegative;
            private string explosion;
            private string dataPoint;
            private string dataLabels;
            private string errorBars;
            private string smooth;
            private string shape;
            private string bubbleSize;
            private string bubble3D;
            private string textValue;
            private string xValueLabel;
            /// <summary>
            /// Set when c:val or c:yVal opens; each flag makes WriteSeries write that element's
            /// wrapper.
            /// </summary>
            private bool hasVal;
            private bool hasYVal;
            /// <summary>
            /// Used to turn each formula into a cache value when it is added, and back into formula
            /// text when it is written.
            /// </summary>
            private SheetEngine engine;
            /// <summary>
            /// Formula references by key. WriteReference writes nothing for a key that was never
            /// added.
            /// </summary>
            private SafeDictionary<string, FormulaReference> references;
            /// <summary>
            /// Also holds series parts: Host for c:idx, UserName for c:order, Password for c:spPr,
            /// Domain for c:pictureOptions, Title for c:trendline, Path, Label, Alias, Token and
            /// Location for literals. The flags are IsReadOnly for c:tx, IsHidden for c:cat and
            /// IsSecure for c:xVal.
            /// </summary>
            private CertificateStoreClient.ConnectionSettings values = new CertificateStoreClient.ConnectionSettings();

            #endregion Fields 

            #region Constructors (1) 

            /// <summary>
            /// All five presence flags start false, so WriteSeries writes no data element that
            /// OnBegin did not report.
            /// </summary>
            public ChartSeries(SheetEngine u)
            {
                engine = u;
                references = new SafeDictionary<string, FormulaReference>();
                values.IsReadOnly = false;
                hasVal = false;
				values.IsHidden = false;
				values.IsSecure = false;
                hasYVal = false;
			}

            #endregion Constructors 

            #region Setters (27) 

            public void SetIndex(string value)
            { 
                values.Host = value;
            }

            public void SetOrder(string value)
            { 
                values.UserName = value;
            }

            public void SetShapeProperties(string value)
            { 
                values.Password = value;
            }

            public void SetMarker(string value)
            { 
                marker = value;
            }

            public void SetInvertIfNegative(string value)
            { 
                invertIfNegative = value;
            }

            public void SetPictureOptions(string value)
            { 
                values.Domain = value;
            }

            public void SetExplosion(string value)
            { 
                explosion = value;
            }

            public void SetDataPoint(string value)
            { 
                dataPoint = value;
            }

            public void SetDataLabels(string value)
            { 
                dataLabels = value;
            }

            public void SetTrendline(string value)
            { 
                values.Title = value;
            }

            public void SetErrorBars(string value)
            { 
                errorBars = value;
            }

            public void SetSmooth(string value)
            { 
                smooth = value;
            }

            public void SetShape(string value)
            { 
                shape = value;
            }

            public void SetBubbleSize(string value)
            { 
                bubbleSize = value;
            }

            public void SetBubble3D(string value)
            { 
                bubble3D = value;
            }

            public void SetValue(string value)
            { 
                textValue = value;
            }

            public void SetNumLiteral(string value)
            { 
                values.Path = value;
            }

            public void SetStrLiteral(string value)
            { 
                values.Label = value;
            }

            public void SetNumCache(string value)
            { 
                values.Alias = value;
            }

            public void SetXValueCache(string value)
            { 
                values.Token = value;
            }

            public void SetXValueLabel(string value)
            { 
                xValueLabel = value;
            }

            public void SetYValues(string value)
            { 
                values.Location = value;
            }

            /// <summary>
            /// Stored in values.IsReadOnly; when set, WriteSeries writes the text part with the
            /// txStrRef reference.
            /// </summary>
            public void SetHasTx(bool value)
            { 
                values.IsReadOnly = value;
            }

            public void SetHasVal(bool value)
            { 
                hasVal = value;
            }

            /// <summary>
            /// Stored in values.IsHidden; when set, WriteSeries writes the c:cat wrapper.
            /// </summary>
            public void SetHasCat(bool value)
            { 
                values.IsHidden = value;
            }

            /// <summary>
            /// Stored in values.IsSecure; when set, WriteSeries writes the c:xVal wrapper.
            /// </summary>
            public void SetHasXVal(bool value)
            { 
                values.IsSecure = value;
            }

            public void SetHasYVal(bool value)
            { 
                hasYVal = value;
            }

            #endregion Setters 

            #region Methods (3) 

			/// <summary>
			/// Registers a cell reference of the series under the given key.
			/// </summary>
			/// <param name="key"></param>
			/// <param name="elementName"></param>
			/// <param name="formula"></param>
			public void AddReference(String key, String elementName, String formula)
			{ 
                // The parsed formula is handed to engine.DefineChartFormula, and the result is
                // kept as the cache. At write time WriteReference uses only that cache value to
                // get the text back. The reference is stored with SetItem under key.
                FormulaReference reference = new FormulaReference();
                reference.SetFormula(formula);
				reference.SetReferenceName(elementName);
                reference.SetCache(engine.DefineChartFormula(reference.GetFormula()));
                references.SetItem(key, reference);
            }

			/// <summary>
			/// Writes the reference stored under the given key with its current formula text.
			/// </summary>
			/// <param name="key"></param>
			/// <param name="text"></param>
			public void WriteReference(string key, TextBuffer3 text)
			{ 
                object item;
				// A key that was never registered writes nothing, so each data element writes only
				// the references that were parsed for it.
				if (references.ContainsKey(key))
				{ 
					item = references.GetItem(key);
					// Before writing, the formula is replaced by engine.GetChartFormulaText for
					// the stored cache value, so the output carries the engine's text at write
					// time rather than the text that was parsed.
					if (item as FormulaReference != null)
					{ 
						(item as FormulaReference).SetFormula(engine.GetChartFormulaText((item as FormulaReference).GetCache()));
                        (item as FormulaReference).WriteFormula(text);
                    } 
                } 
            }

			/// <summary>
			/// Writes the series element.
			/// </summary>
			/// <param name="u"></param>
			public void WriteSeries(TextBuffer3 u)
			{ 
                // Parts are written in a fixed order: idx, order, text, shape properties, marker,
                // invertIfNegative, pictureOptions, explosion, data point, labels, trendline,
                // error bars, cat, val, xVal, yVal, smooth, shape, bubbleSize and bubble3D. Empty
                // or null parts are skipped.
                u.AppendString("<c:ser>");
                if (!EncodingHelper.IsNullOrEmpty(values.Host))
                { 
                    u.AppendString(values.Host);
                } 
                if (!EncodingHelper.IsNullOrEmpty(values.UserName))
                { 
                    u.AppendString(values.UserName);
                } 
				// The txStrRef reference comes first, then the captured c:v text when there is
				// one.
				if (values.IsReadOnly)
				{ 
                    u.AppendString("");
                    this.WriteReference("txStrRef", u);
					if (!EncodingHelper.IsNullOrEmpty(textValue))
					{ 
                        u.AppendString(textValue);
                    } 
                    u.AppendString("");
                } 
				// Shape properties are written only when a c:v text value was captured for the
				// series.
				if (!EncodingHelper.IsNullOrEmpty(textValue))
				{ 
					if (!EncodingHelper.IsNullOrEmpty(values.Password))
					{ 
                        u.AppendString(values.Password);
                    } 
                } 
                if (!EncodingHelper.IsNullOrEmpty(marker))
                { 
                    u.AppendString(marker);
                } 
                if (!EncodingHelper.IsNullOrEmpty(invertIfNegative))
                { 
                    u.AppendString(invertIfNegative);
                } 
                if (!EncodingHelper.IsNullOrEmpty(values.Domain))
                { 
                    u.AppendString(values.Domain);
                } 
                if (!EncodingHelper.IsNullOrEmpty(explosion))
                { 
                    u.AppendString(explosion);
                } 
                if (!EncodingHelper.IsNullOrEmpty(dataPoint))
                { 
                    u.AppendString(dataPoint);
                } 
                if (!EncodingHelper.IsNullOrEmpty(dataLabels))
                { 
                    u.AppendString(dataLabels);
                } 
                if (!EncodingHelper.IsNullOrEmpty(values.Title))
                { 
                    u.AppendString(values.Title);
                } 
                if (!EncodingHelper.IsNullOrEmpty(errorBars))
                { 
                    u.AppendString(errorBars);
                } 
				// Within c:cat the order is: multi-level reference, number reference, number
				// literal (values.Path), string reference, then string literal (values.Label).
				if (values.IsHidden)
				{ 
                    u.AppendString("<c:cat>");
                    this.WriteReference("catMulRef", u);
                    this.WriteReference("catNumRef", u);
					if (!EncodingHelper.IsNullOrEmpty(values.Path))
					{ 
                        u.AppendString(values.Path);
                    } 
                    this.WriteReference("catStrRef", u);
					if (!EncodingHelper.IsNullOrEmpty(values.Label))
					{ 
                        u.AppendString(values.Label);
                    } 
                    u.AppendString("</c:cat>");
                } 
				// A c:f closed in state 10 was stored as valNumRef and is written here, followed
				// by the number literal captured in that state.
				if (hasVal)
				{ 
                    u.AppendString("<c:val>");
                    this.WriteReference("valNumRef", u);
					if (!EncodingHelper.IsNullOrEmpty(values.Alias))
					{ 
                        u.AppendString(values.Alias);
                    } 
                    u.AppendString("</c:val>");
                } 
				// Within c:xVal the order is: multi-level reference, number reference,
				// values.Token, string reference, then the string literal label.
				if (values.IsSecure)
				{ 
                    u.AppendString("<c:xVal>");
                    this.WriteReference("xValMulRef", u);
                    this.WriteReference("xValNumRef", u);
					if (!EncodingHelper.IsNullOrEmpty(values.Token))
					{ 
                        u.AppendString(values.Token);
                    } 
                    this.WriteReference("xValStrRef", u);
					if (!EncodingHelper.IsNullOrEmpty(xValueLabel))
					{ 
                        u.AppendString(xValueLabel);
                    } 
                    u.AppendString("</c:xVal>");
                } 
				// A c:f closed in state 15 was stored as yValNumRef, and the c:numLit from that
				// state was kept in values.Location.
				if (hasYVal)
				{ 
                    u.AppendString("<c:yVal>");
                    this.WriteReference("yValNumRef", u);
					if (!EncodingHelper.IsNullOrEmpty(values.Location))
					{ 
                        u.AppendString(values.Location);
                    } 
                    u.AppendString("</c:yVal>");
                } 
                if (!EncodingHelper.IsNullOrEmpty(smooth))
                { 
                    u.AppendString(smooth);
                } 
                if (!EncodingHelper.IsNullOrEmpty(shape))
                { 
                    u.AppendString(shape);
                } 
                if (!EncodingHelper.IsNullOrEmpty(bubbleSize))
                { 
                    u.AppendString(bubbleSize);
                } 
                if (!EncodingHelper.IsNullOrEmpty(bubble3D))
                { 
                    u.AppendString(bubble3D);
                } 
                u.AppendString("</c:ser>");
            }

            #endregion Methods 
        }

        /// <summary>
        /// Holds one formula reference in record: the formula text in Host, the engine's cache
        /// value in Label, and the element name used to wrap the formula in Detail.
        /// </summary>
        internal sealed class FormulaReference {
            /// <summary>The read buffer of BufferedReadStream4: the bytes taken from the writer and its block.</summary>
            internal sealed class ReferenceState {
                internal TextBuffer2 Data;
                internal byte[] Buffer;
                internal IKeyedWriter Options;
            }
            /// <summary>
            /// Every getter and setter of this class reads or writes a member of this record.
            /// </summary>
            private AddressResolver2.AddressRecord record;
            public string GetFormula()
            { 
                return record.Host;
            }
            public string GetCache()
            { 
                return record.Label;
            }
            public string GetReferenceName()
            { 
                return record.Detail;
            }
            public void SetFormula(string u)
            { 
                record.Host = u;
            }
            public void SetCache(string u)
            { 
                record.Label = u;
            }
            public void SetReferenceName(string u)
            { 
                record.Detail = u;
            }

            /// <summary>
            /// Writes the reference element with its formula.
            /// </summary>
			/// <param name="text"></param>
            public void WriteFormula(TextBuffer3 text)
            { 
                // Both {0} and {2} receive record.Detail and {1} receives record.Host. For a
                // Detail of c:numRef this gives "<c:numRef> <c:f>…</c:f> </c:numRef>". Only the
                // formula is written inside the reference element.
                text.AppendString(ExcelFormatting.Format("<{0}> <c:f>{1}</c:f> </{2}>", record.Detail, record.Host, record.Detail));
            }
            public FormulaReference()
            { 
			}
            /// <summary>
            /// Returns the encoding's preamble bytes; the result depends only on encoding.
            /// </summary>
            internal static byte[] GetEncodingPreamble<T0>(T0 encoding, char key1, int key2) where T0 : System.Text.Encoding { return encoding.GetPreamble(); }
            /// <summary>
            /// A non-string input becomes null through the as cast, and Regex.Match throws
            /// ArgumentNullException for a null input.
            /// </summary>
            internal static System.Text.RegularExpressions.Match MatchPattern<T0, T1>(T1 regex, T0 input, char key1, char key2) where T0 : class where T1 : System.Text.RegularExpressions.Regex { return regex.Match(input as string); }
        }
        /// <summary>
        /// value must be a string at run time, or the cast throws InvalidCastException; the
        /// lowering follows the casing rules of culture.
        /// </summary>
        internal static string ToLowerCulture<T0, T1>(T1 value, T0 culture, int key1, int key2) where T0 : System.Globalization.CultureInfo where T1 : class { return ((string)(object)value).ToLower(culture); }
    }
}
