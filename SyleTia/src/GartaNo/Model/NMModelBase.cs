using System;
using System.ComponentModel;

namespace GartaNo.Model
{
    public class NMModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        //btmp source나 String.Format()을 이용하는 경우는 상관 없지만 Text="퍼센트, 구분자"와 같이 사용하는 값들은 OnPropertyChanged에 넣어주지 않으면 
        //UI에서 값을 가져오지 못하는 현상이 발생함
        public virtual void OnPropertyChanged(string propName)
        {
            // Raised through RunUI so bound controls receive the change on the UI thread once
            // GartaNoCommon.Init has run.
            GartaNoCommon.RunUI(() =>
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propName));
            });
        }

        public virtual void OnPropertyChanged(string[] propertyNames)
        {
            foreach(string propertyName in propertyNames)
            {
                OnPropertyChanged(propertyName);
            }
        }
    }
}
