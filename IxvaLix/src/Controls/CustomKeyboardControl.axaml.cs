/*
 * A user control that exposes a keyboard's layout and appearance as styled properties and raises
 * KeyPressed when KeyClickCommand runs with a key. The constructor loads the XAML content, makes
 * the control its own DataContext so bindings resolve against these properties, makes sure Keys
 * holds a list, and then builds the command. The command passes a parameter on only when it is a
 * KeyboardKey. OnKeyPressed wraps that key in KeyboardKeyEventArgs for the event's subscribers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace IxvaLix.Controls
{
    public partial class CustomKeyboardControl : UserControl
    {
        /// <summary>
        /// Registered without a default, so Keys reads null until something assigns it; the
        /// constructor fills that gap with an empty list.
        /// </summary>
        public static readonly StyledProperty<IList<KeyboardKey>> KeysProperty =
            AvaloniaProperty.Register<CustomKeyboardControl, IList<KeyboardKey>>(nameof(Keys));
        
        /// <summary>
        /// Rows and Columns only store numbers here; nothing in this class checks the length of
        /// Keys against Rows times Columns.
        /// </summary>
        public static readonly StyledProperty<int> RowsProperty =
            AvaloniaProperty.Register<CustomKeyboardControl, int>(nameof(Rows), defaultValue: 4);

        public static readonly StyledProperty<int> ColumnsProperty =
            AvaloniaProperty.Register<CustomKeyboardControl, int>(nameof(Columns), defaultValue: 12);

        public static readonly StyledProperty<double> SpacingProperty =
            AvaloniaProperty.Register<CustomKeyboardControl, double>(nameof(Spacing), defaultValue: 4.0);
        
        public static readonly StyledProperty<Avalonia.Media.IBrush> KeyboardBackgroundProperty =
            AvaloniaProperty.Register<CustomKeyboardControl, Avalonia.Media.IBrush>(nameof(KeyboardBackground), defaultValue: Avalonia.Media.Brushes.LightGray);

        public static readonly StyledProperty<Avalonia.Media.IBrush> DefaultKeyBackgroundProperty =
            AvaloniaProperty.Register<CustomKeyboardControl, Avalonia.Media.IBrush>(nameof(DefaultKeyBackground), defaultValue: Avalonia.Media.Brushes.White);

        public static readonly StyledProperty<Avalonia.Media.IBrush> DefaultKeyForegroundProperty =
            AvaloniaProperty.Register<CustomKeyboardControl, Avalonia.Media.IBrush>(nameof(DefaultKeyForeground), defaultValue: Avalonia.Media.Brushes.Black);

        public static readonly StyledProperty<Avalonia.Media.IBrush> KeyBorderBrushProperty =
            AvaloniaProperty.Register<CustomKeyboardControl, Avalonia.Media.IBrush>(nameof(KeyBorderBrush), defaultValue: Avalonia.Media.Brushes.Black);

        public static readonly StyledProperty<Thickness> KeyBorderThicknessProperty =
            AvaloniaProperty.Register<CustomKeyboardControl, Thickness>(nameof(KeyBorderThickness), defaultValue: new Thickness(1.0));
        
        public IList<KeyboardKey> Keys
        {
            get => GetValue(KeysProperty);
            set => SetValue(KeysProperty, value);
        }
        
        public int Rows
        {
            get => GetValue(RowsProperty);
            set => SetValue(RowsProperty, value);
        }

        public int Columns
        {
            get => GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        public double Spacing
        {
            get => GetValue(SpacingProperty);
            set => SetValue(SpacingProperty, value);
        }

        public Avalonia.Media.IBrush KeyboardBackground
        {
            get => GetValue(KeyboardBackgroundProperty);
            set => SetValue(KeyboardBackgroundProperty, value);
        }

        public Avalonia.Media.IBrush DefaultKeyBackground
        {
            get => GetValue(DefaultKeyBackgroundProperty);
            set => SetValue(DefaultKeyBackgroundProperty, value);
        }

        public Avalonia.Media.IBrush DefaultKeyForeground
        {
            get => GetValue(DefaultKeyForegroundProperty);
            set => SetValue(DefaultKeyForegroundProperty, value);
        }

        public Avalonia.Media.IBrush KeyBorderBrush
        {
            get => GetValue(KeyBorderBrushProperty);
            set => SetValue(KeyBorderBrushProperty, value);
        }

        public Thickness KeyBorderThickness
        {
            get => GetValue(KeyBorderThicknessProperty);
            set => SetValue(KeyBorderThicknessProperty, value);
        }

        /// <summary>
        /// Carries the pressed key to KeyPressed handlers; Key is set once in the constructor and
        /// cannot be changed afterwards.
        /// </summary>
        public sealed class KeyboardKeyEventArgs : EventArgs
        {
            public KeyboardKeyEventArgs(KeyboardKey key)
            {
                Key = key;
            }

            public KeyboardKey Key { get; }
        }

        public event EventHandler<KeyboardKeyEventArgs>? KeyPressed;

        /// <summary>
        /// Each press gets a new event-args object, and the null-conditional invoke makes a press
        /// with no subscribers do nothing.
        /// </summary>
        protected virtual void OnKeyPressed(KeyboardKey key)
        {
            KeyPressed?.Invoke(this, new KeyboardKeyEventArgs(key));
        }
        
        /// <summary>
        /// Команда, которую ключи будут вызывать по нажатию.
        /// </summary>
        public ICommand KeyClickCommand { get; }
        
        public CustomKeyboardControl()
        {
            // Loads the XAML-defined content; setting DataContext afterwards points that content's
            // bindings at this control's own properties.
            InitializeComponent();

            // Для XAMLbindings вроде {Binding Keys}, {Binding Spacing} и т.д.
            DataContext = this;

            // A Keys value already in place after InitializeComponent is kept, so only a null is
            // replaced with an empty list.
            if(Keys is null)
                Keys = new List<KeyboardKey>();
            
            // KeyClickCommand is get-only, so the constructor is the only place it can be
            // assigned.
            KeyClickCommand = new DelegateCommand(p =>
            {
                // Any other parameter, including null, is ignored without an error, so the event
                // only ever carries a real key.
                if (p is KeyboardKey key)
                    OnKeyPressed(key);
            });
        }

        /// <summary>
        /// Wraps a single delegate as an ICommand whose Execute calls that delegate with the
        /// parameter unchanged.
        /// </summary>
        private sealed class DelegateCommand : ICommand
        {
            private readonly Action<object?> _execute;

            public DelegateCommand(Action<object?> execute)
            {
                _execute = execute;
            }

            /// <summary>
            /// Execution is always allowed, so there is never a change in state to report through
            /// CanExecuteChanged.
            /// </summary>
            public bool CanExecute(object? parameter) => true;
            public void Execute(object? parameter) => _execute.Invoke(parameter);

            public event EventHandler? CanExecuteChanged
            {
                // The empty accessors discard subscribers rather than storing them, so this
                // command holds no references to handlers.
                add { }
                remove { }
            }
        }
    }
}
