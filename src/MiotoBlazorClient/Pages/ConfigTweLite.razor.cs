/*
 * Blazor page that shows a list of TWE device settings from the shared config and edits one of
 * them, choosing the view from the mode and id route parameters every time parameters are set.
 * Editing works on a JSON-cloned copy. Saving copies that copy back onto the list entry with the
 * same mac, calls the singleton's update and navigates back to the list URL. The copy's conditions
 * are mirrored in a tab-separated text area. It is rebuilt after list edits and parsed back when
 * the text changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using System.Net.Http;
using System.Text.Json;
using System.Net.Http.Json;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MiotoBlazorCommon.Struct;

namespace MiotoBlazorClient.Pages
{
    public partial class ConfigTweLite : ComponentBase
    {
        enum Status
        {
            NOOP = 0,
            TWE_LIST = 1,
            TWE_EDIT = 2,
        };

        private Config config;

        /// <summary>
        /// Tab-separated text of editTwe's conditions, bound to the text area.
        /// </summary>
        private string tsvLines { get; set; } = "";

        [Inject]
        private NavigationManager NavMgr { get; set; }

        [Inject]
        private HttpClient Http { get; set; }

        [Parameter]
        public string mode { get; set; }

        [Parameter]
        public string id { get; set; }


        private ConfigTwe editTwe;


        private Status  status = Status.TWE_LIST;

        protected override async Task OnInitializedAsync()
        {

            // The config arrives through a callback, so StateHasChanged is called there to
            // re-render once it is set.
            await ConfigSingleton.getInstance().getConfigAsync(NavMgr, (c) => {

                config = c;
                StateHasChanged();
            },false);

        }


        #region 標準CT設定

        public void deleteItem(ProductionConditions con)
        {
           
            editTwe.listConditions.Remove(con);
            // Rebuild the text so the text area matches the changed list.
            tsvLines = editTwe.getConditionsTsv();
        }
        public void moveItem(ProductionConditions con, bool isUp)
        {
            editTwe.moveConditions(con, isUp);
            tsvLines = editTwe.getConditionsTsv();
        }

        public void onUpdateTextArea()
        {
            // The text is parsed into the conditions here and is not regenerated.
            editTwe.setConditionsTsv(tsvLines);
        }

        #endregion



        #region ページ操作

        public void StartEditTwe(ConfigTwe twe)
        {
            // Round-tripping through JSON gives an independent copy, so the list entry is
            // untouched until save.
            string json = JsonSerializer.Serialize(twe);

            editTwe = JsonSerializer.Deserialize<ConfigTwe>(json);
            status = Status.TWE_EDIT;

            tsvLines = editTwe.getConditionsTsv();
        }

        public async Task SaveEditTwe()
        {
            //元データを変更
            ConfigTwe twe = config.listTwe.Where(q => q.mac == editTwe.mac).FirstOrDefault();
            // A mac of 0 counts as no match, and then the edits are dropped.
            if(twe != null && twe.mac != 0)
            {
                ConfigTwe.Copy(editTwe, twe);
            }
            editTwe = null;


            status = Status.TWE_LIST;
            await this.UpdateConfig();

            NavMgr.NavigateTo("config/twe/");
        }

        protected async Task UpdateConfig()
        {
            await ConfigSingleton.getInstance().update(NavMgr);
        }

        public string debugMsg { get; set; }

        public void OnPageChange()
        {
            if (id == null) id = "";
            if (mode == null) mode = "";

            // -1 marks an id that fails to parse, e.g. "abc" or "", which shows the list.
            long idNum = -1;
            try
            {
                idNum = Convert.ToInt64(id);
            }catch (Exception){}

            if ( mode.CompareTo("")==0 || idNum == -1)
            {
                status = Status.TWE_LIST;
                return;
            }

            ConfigTwe twe = config.listTwe.Where(q => q.mac == idNum).FirstOrDefault();
            if( twe == null || twe.mac == 0)
            {
                status = Status.TWE_LIST;
                return;
            }

            // Mode must equal the enum name "TWE_EDIT". Any other non-empty mode with a valid id
            // redirects to the list.
            if (mode.CompareTo(Status.TWE_EDIT.ToString()) ==0 )
            {
                status = Status.TWE_EDIT;
                StartEditTwe(twe);
                return;
            }

            NavMgr.NavigateTo("config/twe/");

        }

        /// <summary>
        /// Runs on every parameter change, so a URL change reselects the view.
        /// </summary>
        protected override void OnParametersSet()
        {
            base.OnParametersSet();

            OnPageChange();
        }
        #endregion
    }
}
