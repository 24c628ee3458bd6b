using System;
using System.Windows.Controls;

namespace Plugin_ASLEquationOfMotion
{
    /// <summary>
    /// A Label that tells when its Content changes, so the trackballs can follow the cursor time.
    /// </summary>
    public class CustomLabel : Label
    {
        public event EventHandler ContentChanged;

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            ContentChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
