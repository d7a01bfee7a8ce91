/*
 * Shows sample ticket lines in LineText that mark where a value would be read under the chosen
 * parsing mode. Each of the five dependency properties passes changes through RenderSet, from both
 * its CLR setter and its change callback. Every update therefore stores the value and rebuilds the
 * whole list. Dispose clears the bindings on all five properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Reliance.NET.UI.ViewModels;

namespace Reliance.NET.UI.Controls
{
    public partial class SampleSentryTicket : UserControl, IDisposable
    {
        /// <summary>
        /// The change callback assigns through the CLR setter so that binding-driven changes also
        /// re-render. Setting the same value again raises no further change callback, so the round
        /// trip ends there.
        /// </summary>
        public static readonly DependencyProperty LineNumberToParseOnProperty = DependencyProperty.Register("LineNumberToParseOn", typeof(Int32), typeof(SampleSentryTicket), new UIPropertyMetadata((sender, e) => ((SampleSentryTicket) sender).LineNumberToParseOn= (int) e.NewValue));
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(SentryParsingViews), typeof(SampleSentryTicket), new UIPropertyMetadata((sender, e) => ((SampleSentryTicket) sender).Mode = (SentryParsingViews) e.NewValue));
        public static readonly DependencyProperty CaseSensitiveProperty = DependencyProperty.Register("CaseSensitive", typeof(Boolean), typeof(SampleSentryTicket), new UIPropertyMetadata((sender, e) => ((SampleSentryTicket) sender).CaseSensitive= (bool) e.NewValue));
        public static readonly DependencyProperty NumberOfOccurrencesToSkipProperty = DependencyProperty.Register("NumberOfOccurrencesToSkip", typeof(Int32), typeof(SampleSentryTicket), new UIPropertyMetadata((sender, e) => ((SampleSentryTicket) sender).NumberOfOccurrencesToSkip = (int) e.NewValue));
        public static readonly DependencyProperty KeywordProperty = DependencyProperty.Register("Keyword", typeof(String), typeof(SampleSentryTicket), new UIPropertyMetadata((sender, e) => ((SampleSentryTicket) sender).Keyword= (string) e.NewValue));

        public SampleSentryTicket()
        {
            InitializeComponent();
            LineText = new ObservableCollection<string>();
            // All properties are at their defaults here, so Mode is 0 and the generic ticket
            // appears straight away.
            Render();
        }

        private void Render()
        {
            LineText.Clear();
            // Mode 0 is the enum default and draws the generic layout, ignoring the other
            // properties.
            if (Mode == 0)
            {
                RenderDefault();
                return;
            }

            // Any mode other than 0, Skip or Exact leaves the list empty.
            if(Mode ==SentryParsingViews.Skip) RenderSkip(Keyword, NumberOfOccurrencesToSkip, CaseSensitive);
            else if(Mode == SentryParsingViews.Exact) RenderExact(LineNumberToParseOn);
        }


        public ObservableCollection<string> LineText { get; set; }

        public Int32 LineNumberToParseOn
        {
            get => (Int32) GetValue(LineNumberToParseOnProperty);
            set => RenderSet(LineNumberToParseOnProperty, value);
        }

        public SentryParsingViews Mode
        {
            get => (SentryParsingViews) GetValue(ModeProperty);
            set => RenderSet(ModeProperty, value);
        }

        public Boolean CaseSensitive
        {
            get => (Boolean) GetValue(CaseSensitiveProperty);
            set => RenderSet(CaseSensitiveProperty, value);
        }

        public Int32 NumberOfOccurrencesToSkip
        {
            get => (Int32) GetValue(NumberOfOccurrencesToSkipProperty);
            set => RenderSet(NumberOfOccurrencesToSkipProperty, value);
        }

        public String Keyword
        {
            get => (String) GetValue(KeywordProperty);
            set => RenderSet(KeywordProperty, value);
        }

        private void RenderDefault()
           {
               // Adds four blank lines and then the amount line, so the award sits on the fifth
               // line.
               for (var i = 0; i < 4; i++) LineText.Add(string.Empty);
               LineText.Add("AWARDS $100.00");
           }

           private void RenderSkip(string keyword, int skip, bool caseSensitive)
           {
               // Case-insensitive matching is shown by upper-casing the keyword. A null keyword
               // stays null and prints as empty text.
               if(!caseSensitive) keyword = keyword?.ToUpper();
               // Up to four skips are listed in full. For example, skip 2 gives "(Occurrence #1)
               // K", "(Occurrence #2) K" and "K $100.00". A skip of zero or less gives only the
               // amount line.
               if (skip < 5) 
               {
                   for (var i = 1; i <= skip; i++) LineText.Add($"(Occurrence #{i}) {keyword}"); 
                   LineText.Add(keyword + " $100.00");
                   return;
               }
               // Larger counts collapse the middle and always produce five lines. For example,
               // skip 7 gives #1, #2, "Occurrence #3 ... Occurrence #6", #7 and then the amount
               // line.
               LineText.Add($"(Occurrence #1) " + keyword);
               LineText.Add($"(Occurrence #2) " + keyword);
               LineText.Add($"Occurrence #3 ... Occurrence #{skip - 1}");
               LineText.Add($"(Occurrence #{skip}) " + keyword);
               LineText.Add(keyword + " $100.00");
           }

           private void RenderExact(int line)
           {
               // Short line numbers are listed in full, with the amount on the target line. For
               // example, 3 gives "(Line #1)", "(Line #2)" and "(Line #3) $100.00". A value of 1
               // or less still prints "(Line #1) $100.00".
               if (line < 5)
               {
                   int i = 1;
                   for (; i < line; i++) LineText.Add($"(Line #{i})");
                   LineText.Add($"(Line #{i}) $100.00");
                   return;
               }

               // From 5 upward the middle collapses. For example, 7 gives "(Line #1)", "(Line
               // #2)", "Line #3 ... Line #5", "(Line #6)" and "(Line #7) $100.00".
               LineText.Add("(Line #1)");
               LineText.Add("(Line #2)");
               LineText.Add($"Line #3 ... Line #{line - 2}");
               LineText.Add($"(Line #{line - 1})");
               LineText.Add($"(Line #{line}) $100.00");
           }

        private void RenderSet(DependencyProperty prop, object value)
        {
            // SetCurrentValue changes the value without replacing an existing binding, which
            // SetValue would remove.
            this.SetCurrentValue(prop, value);
            Render();
        }

        public void Dispose()
        {
            BindingOperations.ClearBinding(this, LineNumberToParseOnProperty);
            BindingOperations.ClearBinding(this, ModeProperty);
            BindingOperations.ClearBinding(this, CaseSensitiveProperty);
            BindingOperations.ClearBinding(this, NumberOfOccurrencesToSkipProperty);
            BindingOperations.ClearBinding(this, KeywordProperty);
        }
    }
}
