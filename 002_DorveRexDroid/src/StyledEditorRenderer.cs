/*
 * Android renderer for StyledEditor. It shows the cursor, can apply the styled background, and
 * maps three element properties onto the native EditText. FontNormalizedSize becomes a pixel text
 * size, CapitalizedFirstLetter becomes the sentence-capitalization input flag, and ReturnKey
 * becomes an IME action plus the multi-line flag. Each mapping is applied once when an element is
 * attached and again whenever its property changes. Text size uses a static ratio between the
 * device's landscape pixel size and a 1280x800 reference, computed on first use.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using static DorveRex.Core.Dependentor;
using DorveRex.Droid;
using DorveRex.XForms;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DorveRex.Droid
{
    public class StyledEditorRenderer : EditorRenderer
    {
        #region Methods

        public StyledEditorRenderer(Android.Content.Context context) : base(context)
        {
        }

        /// <summary>
        /// Zero means the scale is not computed yet. The field is static and shared by every
        /// instance of this renderer.
        /// </summary>
        private static float _Scale = 0;

        #endregion


        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            var entry = (StyledEditor)this.Element;

            // Setup runs for every element change, but only when both the native control and a
            // StyledEditor exist.
            if (Control != null && entry != null)
            {
                this.Control.SetCursorVisible(true);
                if (entry.IsInBackgroundColor) Control.SetBackgroundResource(Resource.Drawable.background_style);

                this.SetFontFormalizedSize((StyledEditor)this.Element);
                // Capitalization and return-key setup change different InputType bits through
                // masks, so calling them in either order gives the same result.
                this.SetFirstLetterCapitalized(entry.CapitalizedFirstLetter);
                this.SetReturnKeyType(entry.ReturnKey);

            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var editor = (StyledEditor)this.Element;

            if (e.PropertyName == Editor.TextColorProperty.PropertyName)
            {
            }
            else if (e.PropertyName == StyledEditor.FontNormalizedSizeProperty.PropertyName)
            {
                this.SetFontFormalizedSize(editor);
            }
            else if (e.PropertyName == StyledEditor.CapitalizedFirstLetterProperty.PropertyName)
            {
                this.SetFirstLetterCapitalized(editor.CapitalizedFirstLetter);
            }
            else if (e.PropertyName == StyledEditor.ReturnKeyProperty.PropertyName)
            {
                SetReturnKeyType(editor.ReturnKey);
            }
        }

        /// <summary>
        /// Zero or negative sizes are ignored. Otherwise, for example, 14 × 2.0 = 28 px.
        /// </summary>
        void SetFontFormalizedSize(StyledEditor entry)
        {
            if (entry.FontNormalizedSize > 0) Control.SetTextSize(Android.Util.ComplexUnitType.Px, (entry.FontNormalizedSize) * Scale);
        }

        private void SetFirstLetterCapitalized(bool capitalized)
        {
            // OR adds the CapSentences flag and AND with its complement removes it, leaving every
            // other input-type bit, including multi-line, as it was. Setting true then false
            // returns the original InputType.
            Control.InputType = capitalized ? Control.InputType | InputTypes.TextFlagCapSentences : Control.InputType & ~InputTypes.TextFlagCapSentences;
        }

        private void SetReturnKeyType(StyledEditor.ReturnKeyType returnKey)
        {
            // Each named return key clears the multi-line flag, because Android shows a newline
            // key instead of the IME action in multi-line text fields. Only the default case
            // restores multi-line entry, with no IME action.
            switch (returnKey)
            {
                case StyledEditor.ReturnKeyType.Send:
                    Control.InputType = Control.InputType & ~InputTypes.TextFlagMultiLine;
                    Control.ImeOptions = global::Android.Views.InputMethods.ImeAction.Done;
                    break;
                case StyledEditor.ReturnKeyType.Search:
                    Control.InputType = Control.InputType & ~InputTypes.TextFlagMultiLine;
                    Control.ImeOptions = global::Android.Views.InputMethods.ImeAction.Search;
                    break;
                case StyledEditor.ReturnKeyType.Done:
                    Control.InputType = Control.InputType & ~InputTypes.TextFlagMultiLine;
                    Control.ImeOptions = global::Android.Views.InputMethods.ImeAction.Go;
                    break;
                case StyledEditor.ReturnKeyType.Next:
                    Control.InputType = Control.InputType & ~InputTypes.TextFlagMultiLine;
                    Control.ImeOptions = global::Android.Views.InputMethods.ImeAction.Next;
                    break;
                case StyledEditor.ReturnKeyType.Go:
                    Control.InputType = Control.InputType & ~InputTypes.TextFlagMultiLine;
                    Control.ImeOptions = global::Android.Views.InputMethods.ImeAction.Send;
                    break;
                default:
                    Control.InputType = Control.InputType | InputTypes.TextFlagMultiLine;
                    Control.ImeOptions = global::Android.Views.InputMethods.ImeAction.ImeNull;
                    break;
            }
        }

        /// <summary>
        /// The pixel dimensions are put in landscape order, then min(width/1280, height/800) is
        /// taken. For example, 1280x800 gives exactly 1. Zero falls back to 1.
        /// </summary>
        private static float Scale
        {
            get
            {
                if (_Scale == 0)
                {
                    double absWidth = DeviceDisplay.GlobalInstance.GetPixelWidth();
                    double absHeight = DeviceDisplay.GlobalInstance.GetPixelHeight();

                    if (absWidth < absHeight)
                    {
                        absHeight = DeviceDisplay.GlobalInstance.GetPixelWidth();
                        absWidth = DeviceDisplay.GlobalInstance.GetPixelHeight();
                    }

                    int w_Reference = 1280; int h_Reference = 800;

                    float widthRatio = (float)absWidth / w_Reference;
                    float heightRatio = (float)absHeight / h_Reference;
                    _Scale = Math.Min(widthRatio, heightRatio);

                    if (_Scale == 0) _Scale = 1;
                }
                return _Scale;
            }
        }
    }
}
