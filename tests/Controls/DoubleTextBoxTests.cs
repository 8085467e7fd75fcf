using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using UserControlLibrary;
using Xunit;

namespace Tests.Controls
{
    // Needs a display: run under xvfb-run.
    public class DoubleTextBoxTests
    {
        // A host form with one box (0..100, Increment 1); the box's TextBox gets the user's keys and wheel.
        static DoubleTextBox Show(out TextBox inner, out Form form)
        {
            form = new Form();
            var box = new DoubleTextBox();
            form.Controls.Add(box);
            form.Show();
            Application.DoEvents();
            inner = box.Controls.OfType<TextBox>().Single();
            return box;
        }

        static void Raise(Control c, string method, EventArgs e) =>
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null)
                .Invoke(c, new object[] { e });

        // The host validates its form, as on leaving the box; returns the ErrorProvider's text.
        static string Validate(DoubleTextBox box)
        {
            box.FindForm().ValidateChildren();
            return box.ExtraValidationErrorMsg;
        }

        [Fact]
        public void DoubleTextBox_EntryKeysAndWheelOnAForm()
        {
            DoubleTextBox box = Show(out TextBox inner, out Form form);
            double hostValue = -1;
            box.DoubleTextValueChanged += (s, e) => hostValue = box.Value;

            inner.Text = "50";
            Assert.Equal(50.0, hostValue);
            Assert.Equal("", Validate(box));

            inner.Text = "150";
            Assert.StartsWith("ERROR: The value must be greater than or equal to", Validate(box));
            Assert.Equal(150.0, box.Value);   // kept as typed, not clamped
            inner.Text = "1-2";
            Assert.Contains("less than or equal to 100", Validate(box));
            Assert.Throws<FormatException>(() => box.Value);
            Assert.Equal(50.0, hostValue);   // no invalid value reaches the host

            inner.Text = "50";
            Raise(inner, "OnKeyDown", new KeyEventArgs(Keys.Up));
            Assert.Equal(51.0, box.Value);
            Raise(inner, "OnKeyDown", new KeyEventArgs(Keys.Down));
            Raise(inner, "OnKeyDown", new KeyEventArgs(Keys.Down));
            Assert.Equal("49.0000", inner.Text);
            Raise(inner, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 5, 5, 60));
            Assert.Equal(50.0, hostValue);
            Raise(inner, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 5, 5, -120));
            Assert.Equal(49.0, box.Value);

            // Ctrl+C and Ctrl+V reach the TextBox; a letter does not.
            foreach (var (key, ch, suppressed) in new[] { (Keys.Control | Keys.C, '\x03', false), (Keys.Control | Keys.V, '\x16', false), (Keys.A, 'a', true) })
            {
                Raise(inner, "OnKeyDown", new KeyEventArgs(key));
                var press = new KeyPressEventArgs(ch);
                Raise(inner, "OnKeyPress", press);
                Assert.Equal(suppressed, press.Handled);
            }
            form.Close();
        }

        [Fact]
        public void DoubleTextBox_StepsStopAtTheLimitsAndNullTextIsAValue()
        {
            DoubleTextBox box = Show(out TextBox inner, out Form form);
            var up = new KeyEventArgs(Keys.Up);
            var down = new KeyEventArgs(Keys.Down);
            foreach (var (text, key, min, max, inclusive, expected) in new[] {
                ("99.5", up, 0.0, 100.0, true, 100.0),    // up past Max: Max
                ("99.5", up, 0.0, 100.0, false, 99.5),    // exclusive Max: clamp point 99, a higher value stays
                ("150", down, 0.0, 100.0, true, 100.0),   // down from above Max: Max
                ("0.5", down, 0.0, 100.0, true, 0.0),     // down past Min: Min
                ("-5", up, 0.0, 100.0, false, 1.0),       // up from below an exclusive Min: Min + Increment
                ("1,250", up, 0.0, 10000.0, true, 1251.0), // group separators: still a number
                ("1-2", down, 10.0, 100.0, true, 10.0) }) // not a number: Min, whatever the key
            {
                box.Minimum = min;
                box.Maximum = max;
                box.UseInclusiveMax = box.UseInclusiveMin = inclusive;
                inner.Text = text;
                Raise(inner, "OnKeyDown", key);
                Assert.Equal(expected, box.Value);
                Assert.Equal("", Validate(box));
            }

            box.NullTextIsAllowed = true;
            inner.Text = " ";
            Assert.Equal(-1.0, box.Value);
            Assert.Equal("", Validate(box));
            form.Close();
        }
    }
}
