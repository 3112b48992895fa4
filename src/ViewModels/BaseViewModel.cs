/*
 * Base for view models: subclass setters call SetProperty, which stores the value and raises
 * PropertyChanged under the caller's property name, but only when the value changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace dentatsukun.ViewModels
{
    /// <summary>
    /// Base モデルクラス
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public BaseViewModel() { }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the name, e.g. a call from the InputTitle setter sends
        /// InputTitle.
        /// </summary>
        protected void SetProperty<TData>(
            ref TData storage, 
            TData value, 
            [CallerMemberName]string propertyName = "")
        {
            // NOTE: null チェック

            if (EqualityComparer<TData>.Default.Equals(storage, value))
            {
                return;
            }

            storage = value;

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    } 
}
