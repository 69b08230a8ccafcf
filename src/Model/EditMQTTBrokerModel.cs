using Microsoft.Toolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ConfigEditor.Model
{
    public class EditMQTTBrokerModel : ObservableObject
    {
        /// <summary>
        /// ファイル選択ダイアログ(ファイル名, フィルター → 選択されたパス、キャンセルは"")
        /// </summary>
        public Func<string, string, string> ShowFileBrowserDialog { get; set; }

        /// <summary>
        /// Returns true only when another broker already uses the name; keeping the selected
        /// broker's own name passes, as for HTTP endpoints.
        /// </summary>
        public bool NameDuplicateCheck(string name, IEnumerable<MQTTBroker> brokers)
        {
            // 同じ名前ならOK
            var current = brokers.Where(x => x.IsSelected).FirstOrDefault();
            if (current?.Name == name)
                return false;
            // 同じ名前が存在したらNG
            return brokers.Any(x => x.Name == name);
        }

        /// <summary>クライアント証明書を選択する</summary>
        public void SelectedCertFile(MQTTBroker broker)
        {
            SelectFile(broker.Certificate, "証明書 (*.crt)|*.crt", file => broker.Certificate = file);
        }

        /// <summary>クライアント秘密鍵を選択する</summary>
        public void SelectedPrivKeyFile(MQTTBroker broker)
        {
            SelectFile(broker.PrivateKey, "秘密鍵 (*.key)|*.key", file => broker.PrivateKey = file);
        }

        /// <summary>ルートCAを選択する</summary>
        public void SelectedRootCAFile(MQTTBroker broker)
        {
            SelectFile(broker.RootCA, "ルートCA (*.pem)|*.pem", file => broker.RootCA = file);
        }

        private void SelectFile(string current, string filter, Action<string> setFile)
        {
            var file = ShowFileBrowserDialog?.Invoke(current, filter);
            // A cancelled choice changes nothing.
            if (string.IsNullOrEmpty(file)) { return; }
            setFile(file);
        }
    }
}
