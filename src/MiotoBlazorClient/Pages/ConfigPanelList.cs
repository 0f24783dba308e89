/*
 * A Blazor page for listing display panels, creating, editing and deleting them, and choosing
 * which devices (by mac) each panel shows and in what order. OnInitializedAsync gets the shared
 * Config through ConfigSingleton, and OnPageChange turns the URL's mode and id into a Status and
 * an editPanel. BuildRenderTree then draws the list, the edit form or the delete prompt for that
 * Status. Edits go to editPanel. SaveEditPanel and DeletePanel write the result into
 * config.listCtPanel2Index, call UpdateConfig and navigate back to the list. A panel's
 * dtFirstTicks is its identity, in URLs as well as in lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MiotoBlazorCommon.Struct;

namespace MiotoBlazorClient.Pages
{
    /// <summary>
    /// Both routes lead to this component; the second carries a Status name and a panel's
    /// dtFirstTicks, which OnPageChange parses back.
    /// </summary>
    [Route("/config/panellist")]
    [Route("/config/panellist/{mode}/{id}")]
    public class ConfigPanelList : ComponentBase
    {
        /// <summary>
        /// Matched against Status names, "PANEL_EDIT" or "PANEL_DELETE"; any other text leaves
        /// status unchanged once the panel is found.
        /// </summary>
        [Parameter]
        public string mode { get; set; }

        /// <summary>
        /// Text of a panel's dtFirstTicks, or "0" to ask for a new panel; anything not parsable as
        /// Int64 shows the list.
        /// </summary>
        [Parameter]
        public string id { get; set; }


        // 設定情報
        private Config config;
        /// <summary>
        /// Rendered as plain text in the paragraph under the heading on every view.
        /// </summary>
        public string debugMsg { get; set; }


        /// <summary>
        /// The enum names double as URL mode segments through ToString, so renaming a member
        /// changes the links and the checks in OnPageChange.
        /// </summary>
        enum Status
        {
            PANEL = 0,
            PANEL_EDIT = 1,
            PANEL_DELETE = 2,

        }
        /// <summary>
        /// Starts as PANEL, the zero value, so the list shows until OnPageChange decides otherwise.
        /// </summary>
        private Status status;

        // 画面構築
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The heading and debug line always render; the rest waits for config. PANEL_EDIT with
            // no editPanel renders nothing beyond the heading.
            builder.AddMarkupContent(0, "<h1>各種設定</h1>\r\n\r\n");
            builder.OpenElement(1, "p");
            builder.AddContent(2, debugMsg);
            builder.CloseElement();
            if (config == null)
            {
                builder.AddMarkupContent(3, "<p>設定情報を取得しています・・・</p>\r\n");
                return;
            }
            if (status == Status.PANEL)
            {
                BuildPanelList(builder);
                return;
            }
            if (status == Status.PANEL_EDIT && editPanel != null)
            {
                BuildEditForm(builder);
                return;
            }
            if (status == Status.PANEL_DELETE)
            {
                BuildDeleteConfirm(builder);
            }
        }

        // パネル一覧
        private void BuildPanelList(RenderTreeBuilder builder)
        {
            // Rows follow the order of listCtPanel2Index, not its index values. Each row's links
            // carry the enum name and the panel's ticks, e.g.
            // config/panellist/PANEL_EDIT/{ticks}/, which a route change turns into an edit or
            // delete view.
            builder.OpenElement(10, "table");
            builder.AddAttribute(11, "class", "table m-0 p-0 w-auto");
            builder.AddMarkupContent(12, "<thead><tr><th>パネル名称</th><th>操作</th></tr></thead>");
            builder.OpenElement(13, "tbody");
            foreach (var e in config.listCtPanel2Index)
            {
                builder.OpenElement(14, "tr");
                builder.OpenElement(15, "td");
                builder.AddContent(16, e.panel.name);
                builder.CloseElement();
                builder.OpenElement(17, "td");

                builder.OpenElement(18, "a");
                builder.AddAttribute(19, "class", "btn btn-primary");
                builder.AddAttribute(20, "href", "config/panellist/" + Status.PANEL_EDIT.ToString() + "/" + e.panel.dtFirstTicks.ToString() + "/");
                builder.AddContent(21, "編集");
                builder.CloseElement();

                builder.OpenElement(22, "a");
                builder.AddAttribute(23, "class", "btn btn-danger");
                builder.AddAttribute(24, "href", "config/panellist/" + Status.PANEL_DELETE.ToString() + "/" + e.panel.dtFirstTicks.ToString() + "/");
                builder.AddContent(25, "削除");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Unlike the row links, this button calls StartEditPanel directly without navigating,
            // so the URL stays on the list while the new panel's form is up.
            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "type", "button");
            builder.AddAttribute(28, "class", "btn btn-primary");
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartEditPanel(null)));
            builder.AddContent(30, "新規作成");
            builder.CloseElement();
            builder.AddMarkupContent(31, "<a class=\"btn btn-secondary\" href=\"config/\">一覧に戻る</a>\r\n");
        }

        // 編集フォーム
        private void BuildEditForm(RenderTreeBuilder builder)
        {
            // OnValidSubmit runs SaveEditPanel only when the form is submitted and DataAnnotations
            // validation passes; the ChildContent lambda ignores its EditContext and draws the
            // fields from editPanel.
            builder.OpenComponent<EditForm>(100);
            builder.AddAttribute(101, "Model", editPanel);
            builder.AddAttribute(102, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveEditPanel));
            builder.AddAttribute(103, "ChildContent", (RenderFragment<EditContext>)(context => form => BuildEditFormContent(form)));
            builder.CloseComponent();
        }

        private void BuildEditFormContent(RenderTreeBuilder form)
        {
            form.OpenComponent<DataAnnotationsValidator>(110);
            form.CloseComponent();
            form.OpenComponent<ValidationSummary>(111);
            form.CloseComponent();

            // パネル名称
            form.AddMarkupContent(112, "<h3>パネル名称</h3>\r\n    ");
            // Value, ValueChanged and ValueExpression together make a two-way binding: typing
            // writes into editPanel.name, and the expression lets validation messages find the
            // field.
            form.OpenComponent<InputText>(113);
            form.AddAttribute(114, "id", "name");
            form.AddAttribute(115, "class", "mb-3");
            form.AddAttribute(116, "Value", editPanel.name);
            form.AddAttribute(117, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { editPanel.name = value; }));
            form.AddAttribute(118, "ValueExpression", (Expression<Func<string>>)(() => editPanel.name));
            form.CloseComponent();

            // フォントサイズ
            form.AddMarkupContent(120, "<h3>フォントサイズ</h3>\r\n    ");
            form.OpenComponent<InputSelect<string>>(121);
            form.AddAttribute(122, "class", "mb-3");
            form.AddAttribute(123, "Value", editPanel.fontSize);
            form.AddAttribute(124, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { editPanel.fontSize = value; }));
            form.AddAttribute(125, "ValueExpression", (Expression<Func<string>>)(() => editPanel.fontSize));
            form.AddAttribute(126, "ChildContent", (RenderFragment)(options =>
            {
                // A fixed list of sizes where 16px is labelled standard; an option is marked
                // selected when it equals fontSize, so a null or unlisted fontSize marks none,
                // since CompareTo then returns nonzero.
                foreach (var q in new string[] { "12px", "16px", "24px", "36px", "48px", "72px", "96px" })
                {
                    var defaultLabel = "";
                    if (q.CompareTo("16px") == 0)
                    {
                        defaultLabel = "(標準)";
                    }
                    options.OpenElement(127, "option");
                    options.AddAttribute(128, "value", q);
                    if (q.CompareTo(editPanel.fontSize) == 0)
                    {
                        options.AddAttribute(129, "selected", true);
                    }
                    options.AddContent(130, q);
                    options.AddContent(131, " ");
                    options.AddContent(132, defaultLabel);
                    options.CloseElement();
                }
            }));
            form.CloseComponent();

            // 情報の更新間隔
            form.AddMarkupContent(140, "<h3>情報の更新間隔</h3>\r\n    ");
            form.AddMarkupContent(141, "<p>「即時更新」を指定し、MiotoServerをWindows 10で稼働させた場合、情報を取得できるのは最大で10台のPC（10接続）までに制限されます。\r\n    10台を超えるパソコンからアクセスする場合は、即時更新以外の値を設定してください。</p>\r\n    ");
            form.OpenComponent<InputSelect<string>>(142);
            form.AddAttribute(143, "class", "mb-3");
            form.AddAttribute(144, "Value", editPanel.pollingSec);
            form.AddAttribute(145, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { editPanel.pollingSec = value; }));
            form.AddAttribute(146, "ValueExpression", (Expression<Func<string>>)(() => editPanel.pollingSec));
            form.AddAttribute(147, "ChildContent", (RenderFragment)(options =>
            {
                // -1 means immediate update and the others are seconds. Option values render as
                // text such as "5", matching the string pollingSec; the selected test compares
                // that text, so "-1" picks immediate update.
                foreach (var q in new int[] { -1, 2, 5, 10, 20 })
                {
                    var label = "";
                    if (q == -1)
                    {
                        label = "即時更新";
                    }
                    else
                    {
                        label = string.Format("{0}秒毎に更新", q);
                    }
                    var selected = editPanel.pollingSec.CompareTo(q.ToString()) == 0;
                    options.OpenElement(148, "option");
                    options.AddAttribute(149, "value", q);
                    if (selected)
                    {
                        options.AddAttribute(150, "selected", true);
                    }
                    options.AddContent(151, label);
                    if (!selected)
                    {
                        options.AddContent(152, " ");
                    }
                    options.CloseElement();
                }
            }));
            form.CloseComponent();

            // 表示対象子機
            form.AddMarkupContent(160, "<h3>表示対象子機</h3>\r\n    ");
            form.OpenElement(161, "table");
            form.AddAttribute(162, "class", "table m-0 p-0 w-auto");
            form.OpenElement(163, "tbody");
            // Devices already on the panel, in list order. Up and down shift an index by 15, and
            // updatePanelTwe then sorts and renumbers in steps of 10, so the device moves exactly
            // one place.
            foreach (var item in editPanel.listMac2Index)
            {
                form.OpenElement(164, "tr");
                form.OpenElement(165, "td");
                form.AddContent(166, getTweInfoStringByMac(item.mac));
                form.CloseElement();
                form.OpenElement(167, "td");

                form.OpenElement(168, "button");
                form.AddAttribute(169, "type", "button");
                form.AddAttribute(170, "class", "btn btn-outline-info");
                // With indices 0,10,20, up on the 20 gives 5, sorting gives 0,5,10, and
                // renumbering leaves it second. Up on the first gives -15 and it stays first.
                // Renumbered indices are multiples of 10, so ±15 never lands on the -1 append
                // value.
                form.AddAttribute(171, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => updatePanelTwe(item.mac, true, item.index - 15)));
                form.AddContent(172, "up");
                form.CloseElement();

                form.OpenElement(173, "button");
                form.AddAttribute(174, "type", "button");
                form.AddAttribute(175, "class", "btn btn-outline-info");
                form.AddAttribute(176, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => updatePanelTwe(item.mac, true, item.index + 15)));
                form.AddContent(177, "down");
                form.CloseElement();

                form.OpenElement(178, "button");
                form.AddAttribute(179, "type", "button");
                form.AddAttribute(180, "class", "btn btn-secondary");
                form.AddAttribute(181, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => updatePanelTwe(item.mac, false, -1)));
                form.AddContent(182, "解除");
                form.CloseElement();

                form.CloseElement();
                form.CloseElement();
            }
            form.CloseElement();
            form.CloseElement();

            // 非表示
            form.AddMarkupContent(190, "<h3>非表示</h3>\r\n    ");
            form.OpenElement(191, "table");
            form.AddAttribute(192, "class", "table m-0 p-0 w-auto");
            form.OpenElement(193, "tbody");
            // Every device in config.listTwe whose mac is not yet on the panel; choosing one
            // appends it after the last shown device.
            foreach (var item in config.listTwe.Where(q => editPanel.listMac2Index.Where(v => v.mac == q.mac).Count() == 0))
            {
                form.OpenElement(194, "tr");
                form.OpenElement(195, "td");
                form.AddContent(196, getTweInfoStringByMac(item.mac));
                form.CloseElement();
                form.OpenElement(197, "td");
                form.OpenElement(198, "button");
                form.AddAttribute(199, "type", "button");
                form.AddAttribute(200, "class", "btn btn-primary");
                form.AddAttribute(201, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => updatePanelTwe(item.mac, true, -1)));
                form.AddContent(202, "選択");
                form.CloseElement();
                form.CloseElement();
                form.CloseElement();
            }
            form.CloseElement();
            form.CloseElement();

            // This is a plain button calling SaveEditPanel itself rather than submitting the
            // EditForm, so the OnValidSubmit path does not run it.
            form.OpenElement(210, "button");
            form.AddAttribute(211, "type", "button");
            form.AddAttribute(212, "class", "btn btn-primary");
            form.AddAttribute(213, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEditPanel));
            form.AddContent(214, "保存");
            form.CloseElement();
            // The link alone leaves a new panel's form up, since its URL is the list's already.
            form.OpenElement(215, "a");
            form.AddAttribute(216, "class", "btn btn-secondary");
            form.AddAttribute(217, "href", "config/panellist/");
            // CancelEditPanel drops the copy, so config keeps its stored values.
            form.AddAttribute(218, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEditPanel));
            form.AddContent(219, "キャンセル");
            form.CloseElement();
        }

        // 削除確認
        private void BuildDeleteConfirm(RenderTreeBuilder builder)
        {
            // Here editPanel is the config's own panel object set by StartDeletePanel; cancelling
            // is only a link back to the list URL.
            builder.OpenElement(300, "h3");
            builder.AddContent(301, editPanel.name);
            builder.AddMarkupContent(302, " を削除しますか？");
            builder.CloseElement();
            builder.OpenElement(303, "button");
            builder.AddAttribute(304, "type", "button");
            builder.AddAttribute(305, "class", "btn btn-danger");
            builder.AddAttribute(306, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeletePanel));
            builder.AddContent(307, "削除");
            builder.CloseElement();
            builder.AddMarkupContent(308, "<a class=\"btn btn-secondary\" href=\"config/panellist/\">キャンセル</a>\r\n");
        }

        // 編集パネル
        private ConfigCtPanel editPanel = null;
        /// <summary>
        /// A new panel gets the current local Ticks as its identity for Save, Delete and URLs. An
        /// existing one is deep-copied by a JSON round trip, so changes stay out of config until
        /// SaveEditPanel. Only members System.Text.Json serializes survive the copy.
        /// </summary>
        public void StartEditPanel(ConfigCtPanel panel = null)
        {
            if (panel == null)
            {
                editPanel = new ConfigCtPanel();
                editPanel.dtFirstTicks = DateTime.Now.Ticks;
            }
            else
            {
                editPanel = System.Text.Json.JsonSerializer.Deserialize<ConfigCtPanel>(System.Text.Json.JsonSerializer.Serialize(panel));
            }
            status = Status.PANEL_EDIT;
        }
        /// <summary>
        /// Discarding the reference is enough, since an edited panel is a copy and a new one was
        /// never added.
        /// </summary>
        public void CancelEditPanel()
        {
            editPanel = null;
            status = Status.PANEL;
        }

        // 削除
        public void StartDeletePanel(ConfigCtPanel panel)
        {
            // Keeps a reference, not a copy; DeletePanel reads only its dtFirstTicks and the
            // prompt its name.
            editPanel = panel;
            status = Status.PANEL_DELETE;

        }
        public async Task DeletePanel()
        {
            // Removes every entry with the same ticks. ToArray takes a snapshot first, because
            // List.Remove while enumerating the live query would throw.
            foreach (var entry in config.listCtPanel2Index.Where(q => q.panel.dtFirstTicks == editPanel.dtFirstTicks).ToArray())
            {
                config.listCtPanel2Index.Remove(entry);
            }
            editPanel = null;
            status = Status.PANEL;
            // Navigating to the list URL after the update takes the route off the deleted panel's
            // ticks, so a later parameter pass shows the list.
            await UpdateConfig();
            NavMgr.NavigateTo("config/panellist/", false);
            return;
        }

        public async Task SaveEditPanel()
        {
            // No entry with these ticks means a new panel, appended at the highest index plus 10,
            // or 0 for an empty list: indices 0,10,30 give 40.
            if (config.listCtPanel2Index.Where(q => q.panel.dtFirstTicks == editPanel.dtFirstTicks).Count() == 0)
            {
                var index = 0L;
                if (config.listCtPanel2Index.Count > 0)
                {
                    index = config.listCtPanel2Index.Max(q => q.index);
                    index += 10;
                }
                config.listCtPanel2Index.Add(new CtPanel2Index() { index = index, panel = editPanel });
            }
            else
            {
                // An existing entry keeps its index and just takes the edited copy in place of the
                // old panel object.
                var item = config.listCtPanel2Index.Where(q => q.panel.dtFirstTicks == editPanel.dtFirstTicks).FirstOrDefault();
                item.panel = editPanel;
            }
            editPanel = null;
            status = Status.PANEL;
            await UpdateConfig();
            // As in DeletePanel, the list URL replaces the edit route so the form is not rebuilt
            // from the old mode and id.
            NavMgr.NavigateTo("config/panellist/", false);
            return;
        }


        /// <summary>
        /// Returns an empty string when config, its listTwe or the device is missing. Otherwise it
        /// returns the name and the mac as at least eight lowercase hex digits, e.g. mac 255 gives
        /// "name (000000ff)".
        /// </summary>
        public string getTweInfoStringByMac(Int64 mac)
        {
            if (config == null)
            {
                return "";
            }
            if (config.listTwe == null)
            {
                return "";
            }
            var conf = config.listTwe.Where(q => q.mac == mac).FirstOrDefault();
            if (conf == null)
            {
                return "";
            }
            return conf.name + " (" + conf.mac.ToString("x8") + ")";
        }
        /// <summary>
        /// Registering with index -1 appends after the current maximum. Registering with another
        /// index moves matching entries to it, and isRegist false removes them all. Every path then
        /// ends in a sort and renumbering to 0,10,20…, replacing the list object.
        /// </summary>
        public void updatePanelTwe(long mac, bool isRegist, int index = -1)
        {
            if (isRegist)
            {
                if (index == -1)
                {
                    try
                    {
                        // Max throws InvalidOperationException on an empty list, and the catch
                        // turns that into 0 for the first device.
                        index = editPanel.listMac2Index.Max(q => q.index) + 10;
                    }
                    catch (Exception)
                    {
                        index = 0;
                    }
                    editPanel.listMac2Index.Add(new Mac2Index() { index = index, mac = mac });
                }
                else
                {
                    foreach (var item in editPanel.listMac2Index.Where(q => q.mac == mac))
                    {
                        item.index = index;
                    }
                }
            }
            else
            {
                // A snapshot again, so entries can be removed from the list being filtered.
                foreach (var item in editPanel.listMac2Index.Where(q => q.mac == mac).ToArray())
                {
                    editPanel.listMac2Index.Remove(item);
                }
            }
            // OrderBy is a stable sort, so entries with equal indices keep their current relative
            // order before renumbering.
            editPanel.listMac2Index = editPanel.listMac2Index.OrderBy(q => q.index).ToList();
            index = 0;
            foreach (var item in editPanel.listMac2Index)
            {
                item.index = index;
                index += 10;
            }
            return;
        }



        [Inject]
        private NavigationManager NavMgr { get; set; }

        // HTTP
        [Inject]
        private HttpClient Http { get; set; }
        /// <summary>
        /// Pushes the already-changed config through ConfigSingleton's update, handing it the
        /// NavigationManager.
        /// </summary>
        protected async Task UpdateConfig()
        {
            await ConfigSingleton.getInstance().update(this.NavMgr);
        }

        // URLチェンジ時の処理
        public void OnPageChange()
        {
            // Null mode or id becomes "". Convert.ToInt64 throws on "" or non-numeric text,
            // leaving idNum at -1, which selects the list.
            if (id == null)
            {
                id = "";
            }
            if (mode == null)
            {
                mode = "";
            }
            Int64 idNum = -1;
            try
            {
                idNum = Convert.ToInt64(id);
            }
            catch (Exception)
            {
            }
            // E.g. "config/panellist/PANEL_EDIT/0/" passes this test with idNum 0 and leads to a
            // new panel below.
            if (mode.CompareTo("") == 0 || idNum == -1)
            {
                // 設定トップページ
                status = Status.PANEL;
            }
            else
            {
                // 編集パネルIDから設定インデックスを探す
                var set = config.listCtPanel2Index.Where(q => q.panel.dtFirstTicks == idNum).FirstOrDefault();
                // Unknown ticks fall back to the list, but id 0 goes on with set null as the
                // request for a new panel.
                if (set == null || set.panel == null)
                {
                    if (idNum != 0)
                    {
                        // 見つからない場合は設定トップページに強制リダイレクト
                        status = Status.PANEL;
                        return;
                    }
                }

                // Edit with id 0 builds a fresh panel; otherwise it edits a copy of the found
                // panel. Any mode that matches neither name leaves status as it was.
                if (mode.CompareTo(Status.PANEL_EDIT.ToString()) == 0)
                {
                    status = Status.PANEL_EDIT;
                    if (idNum == 0)
                    {
                        StartEditPanel();
                    }
                    else
                    {
                        StartEditPanel(set.panel);
                    }
                }
                else if (mode.CompareTo(Status.PANEL_DELETE.ToString()) == 0)
                {
                    // There is nothing to delete for id 0, so that case shows the list.
                    if (idNum == 0)
                    {
                        status = Status.PANEL;
                        return;
                    }
                    status = Status.PANEL_DELETE;
                    StartDeletePanel(set.panel);
                }

            }
        }


        /// <summary>
        /// Runs whenever route parameters arrive, including moves between list, edit and delete
        /// URLs, and re-derives the view from them.
        /// </summary>
        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            OnPageChange();
        }



        /// <summary>
        /// The callback stores config, applies the current URL now that OnPageChange can read
        /// config.listCtPanel2Index, and asks for a re-render because the callback sits outside
        /// Blazor's own event handling.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await ConfigSingleton.getInstance().getConfigAsync(this.NavMgr, (Config c) =>
            {
                config = c;
                OnPageChange();
                this.StateHasChanged();
            }, false);
        }
    }
}
