/*
 * A map location with a fixed address and description and a Position that raises PropertyChanged
 * only when set to a different value.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms.Maps;

namespace dentatsukun.ViewModels
{
    public class Location : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        Position _position;

        public string Address { get; }
        public string Description { get; }
        public Position Position
        {
            get => _position;
            set
            {
                if (_position.Equals(value))
                {
                    return;
                }

                _position = value;
                PropertyChanged?.Invoke(this,
                    new PropertyChangedEventArgs(nameof(Position)));
            }
        }
        public Location(string address, string description, Position position)
        {
            Address = address;
            Description = description;
            // Goes through the setter; no handler can be attached yet, and a position equal to the
            // default leaves the field unchanged.
            Position = position;
        }
    }
}
