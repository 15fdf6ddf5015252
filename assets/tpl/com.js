/* com.js - the shared script, included in every page by the include placeholder inc.com.js.
   Never write a dollar sign followed by an opening brace here: it would become a placeholder.
   Request: POST /tcrq with body  wf=<urlencoded "k=v&k=v...">&rq=eof ; the answer is a whole page. */

var sbmBusy = false;

/* Posts every named field of form fm with action ac and shows the answer in place of this page. */
function sbmnc(ac) {
  if (sbmBusy) return;
  var f = document.getElementById('fm'), parts = [], hasBst = false;
  for (var i = 0; f && i < f.elements.length; i++) {
    var e = f.elements[i], t = (e.type || '').toLowerCase();
    if (!e.name || e.disabled || e.name == 'ac') continue;
    if (t == 'button' || t == 'submit' || t == 'reset' || t == 'file') continue;
    if ((t == 'checkbox' || t == 'radio') && !e.checked) continue;
    if (e.name == 'bst') hasBst = true;
    /* a raw '&' would split the value on the server; it stores '&' as U+FF06 anyway */
    parts.push(e.name + '=' + String(e.value).replace(/&/g, '\uFF06'));
  }
  if (!hasBst) {
    var se = document.scrollingElement || document.documentElement;
    parts.push('bst=' + Math.round(se.scrollTop));
  }
  parts.push('ac=' + ac);
  var x = new XMLHttpRequest();
  x.open('POST', '/tcrq', true);
  x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded; charset=UTF-8');
  x.onload = function () {
    window.pginit = null;       /* the next page defines its own */
    document.open();
    document.write(x.responseText);
    document.close();
  };
  x.onerror = function () { sbmBusy = false; };
  sbmBusy = true;
  x.send('wf=' + encodeURIComponent(parts.join('&')) + '&rq=eof');
}

function sbm(ac) { sbmnc(ac); }

/* Opens or closes the pick menu pcm-ID. The other menus, but the always open pcm-ins, are closed
   first, unless keep is set. */
function opm(id, keep) {
  var m = document.getElementById('pcm-' + id);
  if (!m) return;
  var show = (m.style.display != 'block');
  var a = keep ? [] : document.querySelectorAll('div[id^="pcm-"]');
  for (var i = 0; i < a.length; i++) if (a[i].id != 'pcm-ins') a[i].style.display = 'none';
  m.style.display = show ? 'block' : 'none';
}

/* Yes/no field NAME with its button NAME-v: '-' = no, yes = the given sign. */
function tgl(name, yes) {
  var e = document.getElementById(name), v = document.getElementById(name + '-v');
  e.value = (e.value == '-') ? yes : '-';
  v.textContent = e.value;
}

/* Pick menu row (server html: pcmc('ID', 'VALUE')): menus menu and ins are actions,
   any other menu fills the form field named ID. */
function pcmc(id, val) {
  if (id == 'menu' || id == 'ins') { sbmnc(id + '-' + val); return; }
  var m = document.getElementById('pcm-' + id);
  if (m) m.style.display = 'none';
  var f = document.getElementById('fm'), e = f ? f.elements.namedItem(id) : null;
  if (e) e.value = val;
}

/* Hides the messages (server html: onclick="clrerr()" on #infos and #errors). */
function clrerr() {
  var a = ['infos', 'errors'];
  for (var i = 0; i < a.length; i++) {
    var e = document.getElementById(a[i]);
    if (e) e.style.display = 'none';
  }
}

/* Yes/no dialog: yes posts action ac (acmain firsttime: yesnoOpen('rescloud', 'message')). */
function yesnoOpen(ac, msg) {
  var d = document.createElement('div');
  d.className = 'yesno';
  d.innerHTML = '<div>' + msg + '</div>';
  var y = document.createElement('button'), n = document.createElement('button');
  y.type = 'button'; y.innerHTML = '&#10003;'; y.onclick = function () { sbmnc(ac); };
  n.type = 'button'; n.innerHTML = '&#10007;'; n.onclick = function () { d.parentNode.removeChild(d); };
  d.appendChild(y); d.appendChild(n);
  document.body.appendChild(d);
}

/* Restores the scroll position posted as bst (report pginit: scrlBst(N)). */
function scrlBst(n) {
  var se = document.scrollingElement || document.documentElement;
  se.scrollTop = n;
}

window.addEventListener('load', function () {
  if (typeof pginit == 'function') pginit();
});
