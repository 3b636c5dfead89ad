/*
 * A contract for turning an event-args value, together with a parameter, into another object.
 */
using System;

namespace CroplandWpf.MVVM
{

  public interface IEventArgsConverter
  {
    object Convert(object value, object parameter);
  }

}
