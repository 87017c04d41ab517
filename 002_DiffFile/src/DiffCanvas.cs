/*
 * Lays out and drives a side-by-side diff view on a WPF canvas. It places two rich text boxes with
 * line-number columns, custom horizontal scrollbars, cursor-position labels, coloured bands and
 * triangles for changed blocks, and a vertical scale of clickable markers. showDifferences fills
 * the left box with SAME and MISSING lines and the right box with SAME and ADDED lines. refresh
 * then sizes the controls and draws bands, triangles and scale entries, one per run of consecutive
 * lines sharing a state. Editing a box restarts a 2-second timer whose handler raises TextChanged
 * on the UI dispatcher. Handlers are detached around programmatic updates so filling documents or
 * setting scrollbar values does not re-enter those paths.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Input;
using System.Linq;
using DiffFile;
using static DiffFile.CmpFiles;
using System.Windows.Threading;

namespace DiffFile {
  public class DiffCanvas {

    /// <summary>
    /// Holds the text boxes and every drawn band and triangle; its Parent is cast to ScrollViewer
    /// in several methods, so it must sit directly inside one.
    /// </summary>
    private Canvas canvasReference;
    private Canvas canvasScrollbar;
    
    /// <summary>
    /// Scrollbar values are ratios of page width to box width, not pixels; initializeScrollBar sets
    /// the range and eventScrollbarValueChanged converts a value back to a pixel offset.
    /// </summary>
    private ScrollBar sb_horizontal1 = new ScrollBar();
    private ScrollBar sb_horizontal2 = new ScrollBar();
    
    private RichTextBox textbox1;
    private RichTextBox textbox2;
    /// <summary>
    /// Scale labels stack vertically here, so each label's height shifts every later label down;
    /// heights are proportional to run lengths.
    /// </summary>
    private StackPanel scaleOfDifferences;

    private Label positionCursor1 = new Label();
    private Label positionCursor2 = new Label();
  
    /// <summary>
    /// Highlight bands added to canvasReference, kept so Clear can remove them before the next
    /// redraw.
    /// </summary>
    private List<Label> labels = new List<Label>();
    private List<Label> linesLeft = new List<Label>();
    private List<Label> linesRight = new List<Label>();
    private List<Polygon> polygones = new List<Polygon>();
    /// <summary>
    /// Static, so every instance shares it; entries are appended in run order by addScale and
    /// indexed by StatusScale.currentPosition for next and previous navigation.
    /// </summary>
    private static List<StatusScale> listScales = new List<StatusScale>();
    
    public double WIDTH_TEXTBOX = 350;
    /// <summary>
    /// Pixel height of one text row; every vertical position is row index times this, so paragraphs
    /// in the text boxes and the number columns are given the same LineHeight.
    /// </summary>
    public static double LINE_HEIGHT = 14;
    /// <summary>
    /// Not set in this class, so it stays 0 unless a caller assigns it before Window_resize.
    /// </summary>
    public double TOP_POSITION;
    public double LEFT_POSITION = 60;
    public double WIDTH_NUMBERS = 60;
    /// <summary>
    /// Converts a column count to pixels: column 100 becomes 700 px.
    /// </summary>
    public const double CHARACTER_WITH = 7;
    /// <summary>
    /// Horizontal gap between the two text boxes; triangles are drawn across it.
    /// </summary>
    public const double WIDTH_MIDDLE = 60;
    private RichTextBox numbers1;
    private RichTextBox numbers2;
    /// <summary>
    /// A value of -1 means not yet measured; the first resize stores window height minus viewer
    /// height and keeps that difference for later resizes.
    /// </summary>
    private double diffHeightWindow = -1;
    public delegate void TextChangeEventHandler(object sender, object e);
    /// <summary>
    /// Raised only after typing pauses; the subscriber gets this canvas as sender and the timer as
    /// argument.
    /// </summary>
    public event TextChangeEventHandler TextChanged;
    /// <summary>
    /// The timer is armed, and the cursor label updated, only when TextChanged has at least one
    /// subscriber.
    /// </summary>
    protected virtual void OnTextChanged(object sender, TextChangedEventArgs e) {
      if (this.TextChanged != null) {
        // Stopping and re-enabling the timer restarts the 2-second wait, so the comparison runs
        // only once typing has paused for 2 seconds. AutoReset is false, so each pause fires once.
        if (timerRefresh.Enabled)
          timerRefresh.Stop();
        timerRefresh.AutoReset = false;
        timerRefresh.Interval = 2000; // 2 seconds
        timerRefresh.Enabled = true;
        initializeScrollbarPosition(sender);
      }
    }
    /// <summary>
    /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the handler goes
    /// through the dispatcher.
    /// </summary>
    private System.Timers.Timer timerRefresh = new System.Timers.Timer();
    private void eventOnTimerElapsed(Object source, ElapsedEventArgs e) {
      // Queues the TextChanged call on the UI thread at Normal priority, so subscribers can touch
      // WPF controls.
      System.Windows.Threading.DispatcherOperation op = System.Windows.Application.Current.Dispatcher.BeginInvoke(
          System.Windows.Threading.DispatcherPriority.Normal,
          (Action)(() => {
            this.TextChanged(this, source);
           })); 
    }

     /// <summary>
     /// Updates the cursor label and scrollbar of the box that raised the event; textbox2 selects
     /// the right-hand pair, any other box the left.
     /// </summary>
     private void initializeScrollbarPosition(object sender) {
      RichTextBox tb = (RichTextBox)sender;
      ScrollBar sb = sb_horizontal1;
      Label label = positionCursor1;
      if (tb == textbox2) {
        sb = sb_horizontal2;
        label = positionCursor2;
      }
      // Handlers are detached while sb.Value is set so the scrollbar's ValueChanged does not
      // scroll the text box in response to its own caret.
      sb.ValueChanged -= eventScrollbarValueChanged;
      tb.SelectionChanged -= eventOnSelectionChanged;
      tb.TextChanged -= eventOnTextChanged;
      int currentColumn = getCurrentColumnNumber(sender); // starts from 0
      int currentLine = getCurrentLineNumber(sender);
      
      // Shows the position as, for example, "L3,c5".
      label.Content = "L" + (currentLine) + ",c" + (currentColumn);

      double pageWidth = tb.Document.PageWidth;
      double columnPosition = currentColumn * CHARACTER_WITH;

      // The scrollbar moves only when the document is wider than the box and the caret lies past
      // one box width; column 100 gives 700 / 350 = 2, the same unit as the Maximum from
      // initializeScrollBar.
      if (pageWidth > WIDTH_TEXTBOX && columnPosition > WIDTH_TEXTBOX) {
        sb.Value = columnPosition / WIDTH_TEXTBOX;
      } else {
        sb.Value = 0;
      }
      tb.TextChanged += eventOnTextChanged;
      tb.SelectionChanged += eventOnSelectionChanged;
      sb.ValueChanged += eventScrollbarValueChanged;
    }
    private void eventOnSelectionChanged(Object sender, RoutedEventArgs e) {
      initializeScrollbarPosition(sender);
    }
    // cannot use 0 => cursor position is between 1 and 2
    private int getCurrentColumnNumber(object sender) {
      RichTextBox tb = (RichTextBox)(sender);
      TextPointer nextPos = tb.CaretPosition;
      TextPointer prevPos = tb.CaretPosition.GetLineStartPosition(0);
      int cur = Math.Max(prevPos.GetOffsetToPosition(nextPos) - 1, 0);
      return cur;
    }
    // cannot use 0 => cursor position is between 1 and 2.
    private int getCurrentLineNumber(object sender) {
      RichTextBox tb = (RichTextBox)(sender);
      
      TextPointer caretPos = tb.CaretPosition.GetLineStartPosition(0);
      
      TextPointer startDocumentPos = tb.Document.ContentStart.GetLineStartPosition(0);

      int currentLineNumber = 0;
      while (true) {
        if (caretPos.CompareTo(startDocumentPos) < 0)
            break;
        currentLineNumber++;
        int numberOfLinesMoved;
        startDocumentPos = startDocumentPos.GetLineStartPosition(1, out numberOfLinesMoved);

        if (numberOfLinesMoved == 0)
            break;
      }
      return currentLineNumber;
    }
    private void eventOnTextChanged(Object sender, TextChangedEventArgs e) {
      this.OnTextChanged(sender, e);      
    }
    /// <summary>
    /// All panels and text boxes come from the caller. The two scrollbars and two cursor labels are
    /// created here and added to canvasScrollbar. Scrollbars start with a 0..0 range until refresh
    /// sets widths. The timer starts disabled.
    /// </summary>
    public DiffCanvas(Canvas canvasReference
                     , Canvas canvasScrollbar
                     , RichTextBox tb1
                     , RichTextBox tb2
                     , RichTextBox numbers1
                     , RichTextBox numbers2
                     , StackPanel scale) {
      this.canvasReference = canvasReference;
      this.canvasScrollbar = canvasScrollbar;
      this.textbox1 = tb1;
      this.textbox2 = tb2;
      this.scaleOfDifferences = scale;
      this.numbers1 = numbers1;
      this.numbers2 = numbers2;

      this.sb_horizontal2.ValueChanged += eventScrollbarValueChanged;
      this.sb_horizontal2.Value = 0;
      this.sb_horizontal2.Maximum = 0;
      this.sb_horizontal2.Minimum = 0;

      this.sb_horizontal1.ValueChanged += eventScrollbarValueChanged;
      this.sb_horizontal1.Value = 0;
      this.sb_horizontal1.Maximum = 0;
      this.sb_horizontal1.Minimum = 0;

      canvasScrollbar.Children.Add(this.sb_horizontal1);
      canvasScrollbar.Children.Add(this.sb_horizontal2);
      canvasScrollbar.Children.Add(this.positionCursor1);
      canvasScrollbar.Children.Add(this.positionCursor2);

      this.positionCursor1.FontSize = 9;
      positionCursor2.FontSize= 9;
      positionCursor1.MinWidth = WIDTH_NUMBERS;
      positionCursor1.HorizontalContentAlignment = HorizontalAlignment.Right;
      positionCursor2.HorizontalContentAlignment = HorizontalAlignment.Right;
      positionCursor2.MinWidth = WIDTH_NUMBERS;

      this.positionCursor2.FontWeight = System.Windows.FontWeights.Bold;
      this.positionCursor1.FontWeight = System.Windows.FontWeights.Bold;
      this.positionCursor1.FontStretch = System.Windows.FontStretches.UltraCondensed;
      this.positionCursor2.FontStretch = System.Windows.FontStretches.UltraCondensed;
      tb1.TextChanged += eventOnTextChanged;
      tb2.TextChanged += eventOnTextChanged;
      tb1.SelectionChanged += eventOnSelectionChanged;
      tb2.SelectionChanged += eventOnSelectionChanged;
      
      this.timerRefresh.Elapsed += eventOnTimerElapsed;
      this.timerRefresh.Enabled = false;
    }
    /// <summary>
    /// Keeps the scroll viewer's height tied to the window and splits the canvas width between the
    /// two boxes. Example: ActualWidth 900 gives (900 - 60 + 60 - 120 - 2) / 2 = 389. textbox1 then
    /// starts at x 60, textbox2 at 60 + 389 + 60 = 509, and numbers2 at 449.
    /// </summary>
    public void Window_resize(Object sender, SizeChangedEventArgs e) {
      if (diffHeightWindow < 0 )
        diffHeightWindow = ((Window)sender).ActualHeight - ((ScrollViewer)canvasReference.Parent).ActualHeight;
      double newHeight = ((Window)sender).ActualHeight - diffHeightWindow;
      ((ScrollViewer)canvasReference.Parent).Height = newHeight;
      
      WIDTH_TEXTBOX = (canvasReference.ActualWidth - WIDTH_MIDDLE + WIDTH_NUMBERS - (LEFT_POSITION*2) - 2)/2;
      double scrollbarHeight = 18;
      this.textbox1.Width = WIDTH_TEXTBOX;
      Canvas.SetLeft(textbox1, LEFT_POSITION);
      Canvas.SetTop(textbox1, TOP_POSITION);
      scaleOfDifferences.MaxHeight = newHeight;
      canvasReference.MinHeight = newHeight;
      this.textbox2.Width = WIDTH_TEXTBOX;
      this.textbox1.MinHeight = newHeight;
      this.textbox2.MinHeight = newHeight;
      Canvas.SetLeft(textbox2, (LEFT_POSITION + WIDTH_TEXTBOX + WIDTH_MIDDLE));
      Canvas.SetTop(textbox2, TOP_POSITION);

      this.numbers1.Width = WIDTH_NUMBERS;
      this.numbers2.Width = WIDTH_NUMBERS;
      this.numbers1.MinHeight = newHeight;
      this.numbers2.MinHeight = newHeight;

      // scrollbar
      Canvas.SetTop(sb_horizontal1, TOP_POSITION);
      Canvas.SetLeft(sb_horizontal1, LEFT_POSITION);
      sb_horizontal1.Width = WIDTH_TEXTBOX;
      sb_horizontal1.Height = scrollbarHeight;
      sb_horizontal1.Orientation = Orientation.Horizontal;
      sb_horizontal1.Minimum = 0;
      
      Canvas.SetTop(sb_horizontal2, TOP_POSITION);
      Canvas.SetLeft(sb_horizontal2, (LEFT_POSITION + WIDTH_TEXTBOX + WIDTH_MIDDLE));
      sb_horizontal2.Width = WIDTH_TEXTBOX;
      sb_horizontal2.Orientation = Orientation.Horizontal;
      sb_horizontal2.Minimum = 0;
      sb_horizontal2.Height = scrollbarHeight;
      
      Canvas.SetTop(positionCursor1, 1);
      Canvas.SetLeft(positionCursor1, 1);
      Canvas.SetTop(positionCursor2, 1);
      Canvas.SetLeft(positionCursor2, (LEFT_POSITION + WIDTH_TEXTBOX + 1));

      // line numbers
      Canvas.SetLeft(numbers1, LEFT_POSITION - WIDTH_NUMBERS);
      Canvas.SetTop(numbers1,  TOP_POSITION);
      Canvas.SetLeft(numbers2, LEFT_POSITION - WIDTH_NUMBERS + WIDTH_TEXTBOX + WIDTH_MIDDLE);
      Canvas.SetTop(numbers2,  TOP_POSITION);

      // Widths changed, so drawn items are removed and, if a result was shown before, redrawn from
      // it at the new sizes.
      Clear();
      if (currentResults != null)
        refresh(currentResults);
    }
    /// <summary>
    /// Returns the whole document as plain text, with paragraph breaks turned into line breaks by
    /// TextRange.
    /// </summary>
    private string getText(RichTextBox tb) {
      TextRange tr = new TextRange(tb.Document.ContentStart, tb.Document.ContentEnd);
      return tr.Text;
    }
    public string getTextF1() {
      return getText(textbox1);
    }
    public string getTextF2() {
      return getText(textbox2);
    }
    
    /// <summary>
    /// Also forgets currentResults, so a later resize draws nothing until new results arrive.
    /// </summary>
    public void ClearAll() {
      this.currentResults = null;
      textbox1.Document.Blocks.Clear();
      textbox2.Document.Blocks.Clear();
      positionCursor1.Content = "";
      positionCursor2.Content = "";
      Clear();
    }
    /// <summary>
    /// Removes drawn bands, triangles and scale entries and resets navigation; document text is
    /// left untouched.
    /// </summary>
    private void Clear() {
      foreach(Label l in labels)
        canvasReference.Children.Remove(l);
      foreach(Polygon p in polygones)
        canvasReference.Children.Remove(p);
      listScales.Clear();
      StatusScale.currentPosition = 0;
      polygones.Clear();
      labels.Clear();
      clearScale();
    }
    /// <summary>
    /// Writes one number per block of the given box, so 3 paragraphs give "1\n2\n3\n". All numbers
    /// go into a single paragraph with LineHeight LINE_HEIGHT so they line up with the text rows.
    /// </summary>
    private void updateNumbersOfLine(RichTextBox tb) {
      RichTextBox numbers = numbers1;
      if (tb == textbox2)
        numbers = numbers2;
      int nbLines = tb.Document.Blocks.Count;
      string text = "";
      int i = 0;
      while(i < nbLines) {
        i++;
        text += ""+i+"\n";
      }
      numbers.Document.Blocks.Clear();
      Paragraph p = new Paragraph();
      p.FontSize = 8;
      p.Foreground = System.Windows.Media.Brushes.Blue;
      p.Padding = new Thickness(0);
      p.TextAlignment = TextAlignment.Right;
      p.Margin = new Thickness(0);
      p.LineHeight = LINE_HEIGHT;
      numbers.Document.Blocks.Add(p);
      p.Inlines.Add(text);
    }
    /// <summary>
    /// Rebuilds one box from the comparison. The left box keeps SAME and MISSING lines, the right
    /// box SAME and ADDED lines, and other entries are skipped. Each line becomes its own
    /// zero-margin paragraph, so block index equals display row. Returns the number of paragraphs
    /// added.
    /// </summary>
    private int setContentTextOfTextbox(ResultCompare r, RichTextBox tb) {
      int numberOfLines = 0;
      ComparedLine.STATE typeOfLine = ComparedLine.STATE.MISSING;
      FlowDocument doc = this.textbox1.Document;
      if (tb == this.textbox2) {
        doc = this.textbox2.Document;
        typeOfLine = ComparedLine.STATE.ADDED;
      }
      doc.Blocks.Clear();
      for (int i = 0; i < r.lines.Count; ) {
        ComparedLine l = r.lines[i];
        if (l.status == typeOfLine || l.status == ComparedLine.STATE.SAME) {
          // A run holds entries of one status, so every entry copied by the inner loop passes the
          // same filter; i advances past the whole run.
          int nb = nbLinesWithSameState(i, r);
          for (int j = nb; j > 0; j--) {
            l = r.lines[i];
            Paragraph pf1 = new Paragraph();
            pf1.Margin = new Thickness(0);
            pf1.TextIndent = CHARACTER_WITH;
            pf1.LineHeight = LINE_HEIGHT;
            doc.Blocks.Add(pf1);
            pf1.Inlines.Add(l.line);
            numberOfLines++;
            i++;
          }
        } else {
          i++;
        }
      }
      return numberOfLines;
    }
    /// <summary>
    /// May be called from any thread; the work is queued on the UI dispatcher. Events are stopped
    /// while documents are rebuilt so clearing and adding blocks does not arm the refresh timer.
    /// </summary>
    public void showDifferences(ResultCompare r) {
      DispatcherOperation op = System.Windows.Application.Current.Dispatcher.BeginInvoke(
          System.Windows.Threading.DispatcherPriority.Normal,
          (Action)(() =>
          {
            stopEvents();

            setContentTextOfTextbox(r,this.textbox1);
            setContentTextOfTextbox(r,this.textbox2);

            Paragraph d = (Paragraph)(textbox1.Document.Blocks.FirstBlock);
            if (d!= null)
              d.LineHeight = LINE_HEIGHT;
            d = (Paragraph)(textbox2.Document.Blocks.FirstBlock);
            if (d!= null)
              d.LineHeight = LINE_HEIGHT;
            restartEvents();

            // Runs after restartEvents because refresh does its own stopEvents and restartEvents
            // pair.
            refresh(r);
            // Z-index 10 keeps the text boxes above the bands and triangles, which use 1.
            Panel.SetZIndex(textbox2, 10);
            Panel.SetZIndex(textbox1, 10);
           })); 
    }
    /// <summary>
    /// Counts consecutive entries from start_nline that share its status; statuses SAME, SAME,
    /// ADDED from 0 give 2. It returns 0 only when start_nline is at or past the end.
    /// </summary>
    private int nbLinesWithSameState(int start_nline, ResultCompare res) {
      bool cont = true;
      int nb_lines = start_nline;
      for(; cont == true && nb_lines < res.lines.Count; nb_lines++) {
        ComparedLine c = res.lines[nb_lines];
        if (c.status != res.lines[start_nline].status)
          return (nb_lines - start_nline);
      }
      return nb_lines - start_nline;
    }
    /// <summary>
    /// Maps the scrollbar value proportionally onto the scrollable pixel width: PageWidth 700, box
    /// 350, Maximum 2 and value 1 give an offset of 175.
    /// </summary>
    private void eventScrollbarValueChanged(Object sender, RoutedPropertyChangedEventArgs<double> e) {
      ScrollBar scroll = (ScrollBar)sender;
      RichTextBox tb = this.textbox1;
      if (scroll == this.sb_horizontal2) {
        tb = this.textbox2;
      }
      Double offSet = (tb.Document.PageWidth - tb.Width) * e.NewValue / scroll.Maximum;
      tb.ScrollToHorizontalOffset(offSet);
    }

    /// <summary>
    /// For a wide page, 700 px in a 350 px box gives Maximum 2 and ViewportSize 0.5. A page no
    /// wider than the box is widened to the box and the range collapses to 0. The line length is
    /// kept in DataContext.
    /// </summary>
    private void initializeScrollBar(RichTextBox tb, ScrollBar sv, double page_width, int numberOfLine) {
      sv.DataContext = numberOfLine;
      if (page_width > WIDTH_TEXTBOX)  {
        tb.Document.PageWidth = page_width;
        sv.Maximum = page_width / WIDTH_TEXTBOX;
        sv.ViewportSize =  WIDTH_TEXTBOX / page_width;
      } else {
        tb.Document.PageWidth = WIDTH_TEXTBOX;
        sv.ViewportSize = WIDTH_TEXTBOX;
        sv.Value = 0;
        sv.Maximum = 0;
        sv.Minimum = 0;
      }
    }
    /// <summary>
    /// Last drawn result, reused by Window_resize to redraw at new sizes.
    /// </summary>
    ResultCompare currentResults = null;
    /// <summary>
    /// Redraws everything from a result. The canvas height follows the taller box: 40 rows give 40
    /// * 14 + 10 = 570.
    /// </summary>
    public void refresh(ResultCompare res) {
      Clear();
      stopEvents();
      currentResults = res;

      int nl1 = this.textbox1.Document.Blocks.Count;
      int nl2 = this.textbox2.Document.Blocks.Count;
      if (nl1 > nl2) {
        canvasReference.Height = nl1*LINE_HEIGHT + 10;
      } else {
        canvasReference.Height = nl2*LINE_HEIGHT + 10;
      }

      // One extra character of width: a longest line of 99 characters gives a 700 px page.
      double page_width = (res.maxLengthF1 + 1) * CHARACTER_WITH;
      initializeScrollBar(this.textbox1, this.sb_horizontal1, page_width, res.maxLengthF1);

      page_width = (res.maxLengthF2 + 1) * CHARACTER_WITH; 
      initializeScrollBar(this.textbox2, this.sb_horizontal2, page_width, res.maxLengthF2);

      numbers1.Height = nl1*LINE_HEIGHT + 10;
      numbers2.Height = nl2*LINE_HEIGHT + 10;

      updateNumbersOfLine(this.textbox1);
      updateNumbersOfLine(this.textbox2);

      // Copies the taller side's heights to the shorter side so both columns scroll together over
      // the same range.
      if (nl2 > nl1) {
        textbox1.Height = this.textbox2.Height ;
        numbers1.Height = numbers2.Height;
      } else {
        numbers2.Height = numbers1.Height;
        textbox2.Height = this.textbox1.Height;
      }

      // lastLineDifferent, taken from the final entry, is the denominator for scale positions and
      // heights. lastLineIsTextBox2 decides whether MISSING runs or ADDED runs add scale entries.
      // With no entries both keep their defaults and addScale returns without adding.
      int lastLineDifferent = 0;
      bool lastLineIsTextBox2 = true;

      if (res.lines.Count > 0) {
        if (res.lines[res.lines.Count - 1].status == ComparedLine.STATE.ADDED) {
          lastLineIsTextBox2 = true;
          lastLineDifferent = res.lines[res.lines.Count - 1].nline1;
        }
        if (res.lines[res.lines.Count - 1].status == ComparedLine.STATE.MISSING) {
          lastLineIsTextBox2 = false;
          lastLineDifferent = res.lines[res.lines.Count - 1].nline2;
        }
        if (res.lines[res.lines.Count - 1].status == ComparedLine.STATE.SAME) {
          if (res.lines[res.lines.Count - 1].nline1 > res.lines[res.lines.Count - 1].nline2) {
            lastLineIsTextBox2 = true;
            lastLineDifferent = res.lines[res.lines.Count - 1].nline1;
          } else {
            lastLineIsTextBox2 = false;
            lastLineDifferent = res.lines[res.lines.Count - 1].nline2;
          }
        }
      }

      bool isGreenScale = true;
      // i jumps by each run's length; a 0 count can only mean the end, so the loop stops.
      for (int i = 0; i < res.lines.Count; ) {
        ComparedLine l = res.lines[i];
        int nb = nbLinesWithSameState(i, res);
        if (nb > 0) {
          if (l.status == ComparedLine.STATE.MISSING) {
            if (lastLineIsTextBox2)
              addScale(nb, lastLineDifferent, l.nline1, System.Windows.Media.Brushes.Transparent);
            // A MISSING run gets a band over its left rows and a triangle from those rows to its
            // right-hand position.
            addLeftRectangle(l.nline1, l.nline2, nb, System.Windows.Media.Brushes.Blue, true);
            addTriangle(l.nline1, l.nline2, nb, System.Windows.Media.Brushes.Blue, true);
            isGreenScale = false;
          } else if (l.status == ComparedLine.STATE.ADDED) {
            if (!lastLineIsTextBox2)
              addScale(nb, lastLineDifferent, l.nline2, System.Windows.Media.Brushes.Transparent);
            // An ADDED run gets a band over its right rows and a triangle pointing from the left
            // position to them.
            addRightRectangle(l.nline1, l.nline2, nb, System.Windows.Media.Brushes.Blue, false);
            addTriangle(l.nline1, l.nline2, nb, System.Windows.Media.Brushes.Blue, false);
            isGreenScale = false;
          } else if (l.status == ComparedLine.STATE.SAME ) {
            // SAME runs always add a blue scale entry positioned by their left-side line number.
            addScale(nb, lastLineDifferent, l.nline1, System.Windows.Media.Brushes.Blue);
          }else {
            isGreenScale = false;
          }
          i = i + nb;
        } else
          i = res.lines.Count;
      }
      // Reached only when every run was SAME or there were none; the scale is emptied and painted
      // light green.
      if (isGreenScale) {
        clearScale();
        this.scaleOfDifferences.Background = System.Windows.Media.Brushes.LightGreen;
      }
      restartEvents();
    }
    /// <summary>
    /// Must be paired with restartEvents. Removing an absent handler does nothing, but adding twice
    /// subscribes twice, so an extra restartEvents would run every handler twice.
    /// </summary>
    private void stopEvents() {
      this.sb_horizontal1.ValueChanged -= eventScrollbarValueChanged;
      this.textbox1.SelectionChanged -= eventOnSelectionChanged;
      this.textbox1.TextChanged -= eventOnTextChanged;
      this.sb_horizontal2.ValueChanged -= eventScrollbarValueChanged;
      this.textbox2.SelectionChanged -= eventOnSelectionChanged;
      this.textbox2.TextChanged -= eventOnTextChanged;
    }
    private void restartEvents() {
      this.sb_horizontal1.ValueChanged += eventScrollbarValueChanged;
      this.textbox1.SelectionChanged += eventOnSelectionChanged;
      this.textbox1.TextChanged += eventOnTextChanged;
      this.sb_horizontal2.ValueChanged += eventScrollbarValueChanged;
      this.textbox2.SelectionChanged += eventOnSelectionChanged;
      this.textbox2.TextChanged += eventOnTextChanged;
    }
    /// <summary>
    /// Removes children from the end so indices of the remaining children stay valid.
    /// </summary>
    private void clearScale() {
      for( int j = scaleOfDifferences.Children.Count; j > 0 ; j--)
          this.scaleOfDifferences.Children.RemoveAt(j-1);
      this.scaleOfDifferences.Background = System.Windows.Media.Brushes.Transparent;
    }
    private void addScale(int nb_line, int maxLine, int current_line, System.Windows.Media.Brush color) {
      if (maxLine <= 0)
        return;  
      double coefficient = current_line * 100 / maxLine;
      double height = nb_line * ((ScrollViewer)canvasReference.Parent).Height / maxLine;
      Label label = new Label();
      StatusScale ss = new StatusScale(color, coefficient, label);
      // Each entry records its index in listScales so a click can resume next and previous
      // navigation from it; after refresh currentPosition equals the entry count.
      ss.position = StatusScale.currentPosition;
      StatusScale.currentPosition++;
      listScales.Add(ss);
      // Keeps very short runs tall enough to see and click.
      label.MinHeight = 2;
      label.DataContext = ss;
      label.MouseDown += OnClickScaleElement;
      label.MouseEnter += this.eventScale_MouseEnter;
      label.MouseLeave += this.eventScale_MouseLeave;
      label.Opacity = 0.4;
      label.Height = height;
      label.Background = color;
      scaleOfDifferences.Children.Add(label);
    }
    private void eventScale_MouseLeave(Object sender, MouseEventArgs e) {
      Label label = (Label)sender;
      StatusScale o = (StatusScale)(label.DataContext);
      label.Opacity = 0.4;
    }
    /// <summary>
    /// Hover lightens the entry from 0.4 to 0.2 opacity; MouseLeave restores 0.4.
    /// </summary>
    private void eventScale_MouseEnter(Object sender, MouseEventArgs e) {
      Label label = (Label)sender;
      StatusScale o = (StatusScale)(label.DataContext);
      label.Opacity = 0.2;
    }
    /// <summary>
    /// The last highlighted scale label and its colour, restored when another entry is selected.
    /// </summary>
    private Label previousScaleLabel;
    private Brush previousScaleBackground;
    /// <summary>
    /// Scrolls to coefficient percent of the canvas height minus a 50 px margin, floored at 0.
    /// Coefficient 18 on a 570 px canvas gives 102.6 - 50 = 52.6. It also paints the chosen label
    /// black after restoring the previous one.
    /// </summary>
    private void goToStatusScale(StatusScale o) {
      double coefficient = o.coefficient;
      ScrollViewer sv = ((ScrollViewer)canvasReference.Parent);
      double scrollBarRatio = coefficient * (canvasReference.ActualHeight) / 100 - 50;
      if (scrollBarRatio < 0)
        scrollBarRatio = 0;

      if (previousScaleLabel != null) {
        previousScaleLabel.Background = previousScaleBackground;
      }  
      previousScaleLabel = o.label;
      previousScaleBackground = previousScaleLabel.Background;
      o.label.Background = System.Windows.Media.Brushes.Black;

      sv.ScrollToVerticalOffset(scrollBarRatio);
    }
    /// <summary>
    /// Setting currentPosition makes the next or previous step continue from the clicked entry.
    /// </summary>
    private void OnClickScaleElement(Object sender, MouseButtonEventArgs e) {
      Label label = (Label)sender;
      StatusScale o = (StatusScale)(label.DataContext);
      StatusScale.currentPosition = o.position;
      goToStatusScale(o);
    }
    /// <summary>
    /// Wraps past the last entry to 0; right after refresh currentPosition equals the count, so the
    /// first step lands on entry 0.
    /// </summary>
    public void OnNextDifference(Object sender, MouseButtonEventArgs e) {
      if (listScales.Count == 0)
        return;
      StatusScale.currentPosition++;
      if (StatusScale.currentPosition >= listScales.Count)
        StatusScale.currentPosition = 0;
      StatusScale o = listScales.ElementAt(StatusScale.currentPosition);
      goToStatusScale(o);
    }
    /// <summary>
    /// Wraps below 0 to the last entry; right after refresh this lands on the last entry.
    /// </summary>
    public void OnPreviousDifference(Object sender, MouseButtonEventArgs e) {
      if (listScales.Count == 0)
        return;
      StatusScale.currentPosition--;
      if (StatusScale.currentPosition < 0)
        StatusScale.currentPosition = listScales.Count - 1;
      StatusScale o = listScales.ElementAt(StatusScale.currentPosition);
      goToStatusScale(o);
    }
    
    /// <summary>
    /// Band over countLine rows of the left box only; height is countLine * LINE_HEIGHT.
    /// </summary>
    private void addLeftRectangle(int left_line, int right_line, int countLine, System.Windows.Media.Brush color, bool leftToRight) {
      this.addLeftLine(left_line, right_line, countLine * LINE_HEIGHT, color);
    }
    private void addRightRectangle(int left_line, int right_line, int countLine, System.Windows.Media.Brush color, bool leftToRight) {
      this.addRightLine(left_line, right_line, countLine * LINE_HEIGHT, color);
    }
    /// <summary>
    /// Bands over the same rows on both sides.
    /// </summary>
    private void addRectangle(int left_line, int right_line, int countLine, System.Windows.Media.Brush color, bool leftToRight) {
      this.addLeftLine(left_line, right_line, countLine * LINE_HEIGHT, color);
      this.addRightLine(left_line, right_line, countLine * LINE_HEIGHT, color);
    }
    /// <summary>
    /// Quadrilateral joining countLine rows on the left to the same count on the right. A count of
    /// 0 gives a 2 px sliver, and 2 px marker bands are added on both sides.
    /// </summary>
    private void addPolygone(int left_line, int right_line, int countLine, System.Windows.Media.Brush color, bool leftToRight) {
      PointCollection points = new PointCollection();
      int pixel_countLine = 2;
      points.Add(new Point(0,left_line * LINE_HEIGHT + 1*2));
      points.Add(new Point(WIDTH_MIDDLE, right_line * LINE_HEIGHT + 1*2));
      if (countLine == 0) {
        points.Add(new Point(WIDTH_MIDDLE, right_line * LINE_HEIGHT + 1*2+pixel_countLine));
        points.Add(new Point(0, left_line * LINE_HEIGHT + 1*2+pixel_countLine));
      } else {
        points.Add(new Point(WIDTH_MIDDLE, (right_line + countLine) * LINE_HEIGHT + 1*2));
        points.Add(new Point(0, (left_line + countLine) * LINE_HEIGHT + 1*2));
      }
      int minValue = left_line;
      if (left_line > right_line)
        minValue = right_line;
      Polygon poly = new Polygon();
      Canvas.SetLeft(poly, LEFT_POSITION + WIDTH_TEXTBOX);
      Canvas.SetTop(poly, minValue * LINE_HEIGHT + 3 + TOP_POSITION);
      Panel.SetZIndex(poly, 1);
      poly.Points = points;
      poly.Fill   = color;
      poly.Opacity = 0.8;
      poly.Stretch = Stretch.Fill;
      canvasReference.Children.Add(poly);
      polygones.Add(poly);
      this.addLeftLine(left_line, right_line, pixel_countLine, System.Windows.Media.Brushes.Blue);
      this.addRightLine(left_line, right_line, pixel_countLine, System.Windows.Media.Brushes.Blue);
    }
    /// <summary>
    /// Triangle across the middle gap. With Stretch.Fill the geometry is shifted so its bounding
    /// box starts at the shape's origin, which is why the top is set from the smaller line number.
    /// Left 5, right 3, count 2 gives points at y 72, 44 and 100 with top 45, so the base spans
    /// 73..101, matching the left band. Thin 2 px marker bands are added at each side's start row.
    /// </summary>
    private void addTriangle(int left_line, int right_line, int countLine, System.Windows.Media.Brush color, bool leftToRight) {
      PointCollection points = new PointCollection();
      int pixel_countLine = 2;
      if (leftToRight) {
         points.Add(new Point(0,left_line * LINE_HEIGHT + 1*2));
         points.Add(new Point(WIDTH_MIDDLE, right_line * LINE_HEIGHT + 1*2));
         points.Add(new Point(0, (left_line + countLine) * LINE_HEIGHT + 1*2));
      } else {
         points.Add(new Point(WIDTH_MIDDLE, (right_line + countLine ) * LINE_HEIGHT + 1*2));
         points.Add(new Point(0, left_line * LINE_HEIGHT + 1*2));
         points.Add(new Point(WIDTH_MIDDLE, right_line * LINE_HEIGHT + 1*2));
      }
      int minValue = left_line;
      if (left_line > right_line)
        minValue = right_line;
      Polygon poly = new Polygon();
      Canvas.SetLeft(poly, LEFT_POSITION + WIDTH_TEXTBOX);
      Canvas.SetTop(poly, minValue * LINE_HEIGHT + 3 + TOP_POSITION);
      Panel.SetZIndex(poly, 1);
      poly.Points = points;
      poly.Fill   = color;
      poly.Opacity = 0.2;
      poly.Stretch = Stretch.Fill;
      canvasReference.Children.Add(poly);
      polygones.Add(poly);
      this.addLeftLine(left_line, right_line, pixel_countLine, color);
      this.addRightLine(left_line, right_line, pixel_countLine, color);
    }
    /// <summary>
    /// Left-side band at row * LINE_HEIGHT + 3 + TOP_POSITION, so row 5 lands at y 73; it is
    /// tracked in labels for Clear.
    /// </summary>
    private void addLeftLine(double left_line, double right_line, double height, System.Windows.Media.Brush color) {
      Label l = new Label();
      l.Opacity = 0.2;
      l.Width = WIDTH_TEXTBOX;
      l.Height = height;
      l.Background = color;
      Canvas.SetLeft(l, LEFT_POSITION);
      Canvas.SetTop(l,left_line * LINE_HEIGHT + 3 + TOP_POSITION);
      Panel.SetZIndex(l, 1);
      canvasReference.Children.Add(l);
      labels.Add(l);
    }
    /// <summary>
    /// Same as addLeftLine, but placed at x = LEFT_POSITION + WIDTH_TEXTBOX + WIDTH_MIDDLE, over
    /// the right box's row.
    /// </summary>
    private void addRightLine(double left_line, double right_line, double height, System.Windows.Media.Brush color) {
      Label l = new Label();
      l.Opacity = 0.2;
      l.Width = WIDTH_TEXTBOX;
      l.Height = height;
      l.Background = color;
      Canvas.SetLeft(l, LEFT_POSITION + WIDTH_TEXTBOX + WIDTH_MIDDLE);
      Canvas.SetTop(l,right_line * LINE_HEIGHT + 3 + TOP_POSITION);
      Panel.SetZIndex(l, 1);
      canvasReference.Children.Add(l);
      labels.Add(l);
    }

    /// <summary>
    /// One scale entry. currentPosition is a static index into listScales shared by all instances.
    /// position is the entry's own index, coefficient its percent position, and label the control
    /// it is drawn with.
    /// </summary>
    private class StatusScale {
      public static int currentPosition = 0;
      public System.Windows.Media.Brush color;
      public double coefficient;
      public int position;
      public Label label;
      
      public StatusScale(System.Windows.Media.Brush color, double coefficient, Label label) {
        this.color = color;
        this.coefficient = coefficient;
        this.label = label;
      }
    }
  }
}
