/*
 * The cooking helper's panel page, embedded in the plugin as `CookingHub.page.js` and run inside the
 * game's own web UI. It defines window.__slcookinghub with status(text), catalog(json) and
 * cooking(json), draws what those carry into a fixed box of its own on the right of the page, and
 * posts what the player presses as `slmod|cookinghub|...` messages through window.vuplex. It decides
 * nothing the plugin decides. Every word shown comes from window.__slcookinghubWords.
 * Plain DOM, plain JavaScript, no build step. Running it again while installed does nothing.
 */
(function () {
  'use strict';

  /** The game's own start button on the cooking screen, pressed for each new start token. */
  var START_BUTTON = '#cooking-start';
  var PREFIX = 'slmod|cookinghub|';
  var PANEL_ID = 'slcookinghub-panel';
  var TIERS = [['tPerfect', 3], ['tGood', 2], ['tNormal', 1], ['tFail', 0]]; // chances are indexed Fail..Perfect
  var STATS = ['sSatiety', 'sStamina', 'sMorale', 'sHealth', 'sVitality'];  // the order of `gives`

  if (window.__slcookinghub) return;
  var leftover = document.getElementById(PANEL_ID);
  if (leftover && leftover.parentNode) leftover.parentNode.removeChild(leftover);

  // ---------- talking to the plugin ----------

  var outbox = [];
  var isReady = false;

  function post(body) {
    var message = PREFIX + body;
    if (window.vuplex && window.vuplex.postMessage) {
      try { window.vuplex.postMessage(message); } catch (e) { /* nothing else to tell */ }
    } else {
      outbox.push(message);
    }
  }

  function diag(error) {
    var text = error && error.stack ? error.stack : String(error);
    post('diag|' + text.replace(/\s+/g, ' ').slice(0, 600));
  }

  /** Wraps one of the page's own functions so what it throws is posted as a diag. */
  function guard(fn) {
    return function () {
      try { return fn.apply(this, arguments); } catch (e) { diag(e); }
    };
  }

  var whenConnected = guard(function () {
    if (isReady || !(window.vuplex && window.vuplex.postMessage)) return;
    isReady = true;
    var waiting = outbox;
    outbox = [];
    post('ready');
    waiting.forEach(function (message) { window.vuplex.postMessage(message); });
  });

  // ---------- words ----------

  var missingWords = {};

  function word(key) {
    var words = window.__slcookinghubWords;
    if (words && typeof words[key] === 'string') return words[key];
    if (words && !missingWords[key]) {
      missingWords[key] = true;
      post('diag|no page word ' + key);
    }
    return key;
  }

  /** The word with its {0}, {1} holes filled. */
  function say(key) {
    var args = arguments;
    return word(key).replace(/\{(\d+)\}/g, function (hole, index) {
      var value = args[Number(index) + 1];
      return value === undefined || value === null ? hole : String(value);
    });
  }

  function signed(n) { return (n >= 0 ? '+' : '') + n; }

  function oneDecimal(n) { return String(Math.round(n * 10) / 10); }

  /** Hours left as `hours` below a day, otherwise as `days`. */
  function timeLeft(hours) {
    return hours >= 24 ? say('days', oneDecimal(hours / 24)) : say('hours', oneDecimal(hours));
  }

  function cookTime(secs) {
    var minutes = Math.round(secs / 60);
    var shown = minutes >= 60 ? say('hm', Math.floor(minutes / 60), minutes % 60) : say('mins', minutes);
    return say('cookTime', shown);
  }

  // ---------- the catalogue ----------

  var catalogue = { types: {}, items: {}, recipes: {} };

  function byId(list) {
    var map = {};
    (list || []).forEach(function (entry) { map[entry.id] = entry; });
    return map;
  }

  function recipeName(id) {
    var recipe = catalogue.recipes[id];
    if (recipe && recipe.name) return recipe.name;
    var dish = recipe && catalogue.items[recipe.dish];
    return dish ? dish.name : '#' + id;
  }

  function itemName(id) { var item = catalogue.items[id]; return item ? item.name : '#' + id; }

  function typeName(id) { var type = catalogue.types[id]; return type ? type.name : '#' + id; }

  // ---------- DOM helpers ----------

  function el(tag, className, text) {
    var node = document.createElement(tag);
    if (className) node.className = className;
    if (text !== undefined && text !== null) node.textContent = text;
    return node;
  }

  function add(parent) {
    for (var i = 1; i < arguments.length; i++) {
      var child = arguments[i];
      if (child === null || child === undefined || child === '') continue;
      parent.appendChild(typeof child === 'string' ? document.createTextNode(child) : child);
    }
    return parent;
  }

  /** A button that posts `command` when pressed (handled by the panel's one click listener). */
  function button(text, command, className) {
    var node = el('button', className || 'b', text);
    node.type = 'button';
    node.setAttribute('data-cmd', command);
    return node;
  }

  function chip(text, className) { return el('span', 'chip ' + (className || ''), text); }

  /** The image at the page-relative path, or the name's first letter without one. */
  function icon(path, name) {
    var letter = el('span', 'ic', Array.from(name || '?')[0] || '?');
    if (!path) return letter;
    var img = el('img', 'ic');
    img.alt = '';
    img.src = path;
    img.onerror = function () { if (img.parentNode) img.parentNode.replaceChild(letter, img); };
    return img;
  }

  function recipeIcon(id) { var r = catalogue.recipes[id]; return icon(r && r.icon, recipeName(id)); }

  function itemIcon(id) { var i = catalogue.items[id]; return icon(i && i.icon, itemName(id)); }

  function line(className) {
    var node = el('div', className);
    for (var i = 1; i < arguments.length; i++) add(node, arguments[i]);
    return node;
  }

  function joined(parts) { return parts.filter(function (p) { return p; }).join(' · '); }

  function chancesText(chances) {
    if (!chances) return '';
    return joined(TIERS.map(function (tier) { return word(tier[0]) + ' ' + chances[tier[1]] + '%'; }));
  }

  function givesText(gives) {
    if (!gives) return '';
    return joined(STATS.map(function (key, index) { return gives[index] ? word(key) + ' ' + gives[index] : ''; }));
  }

  // ---------- the panel ----------

  var style = el('style', null,
    '#' + PANEL_ID + '{position:fixed;top:48px;right:8px;width:370px;max-height:calc(100vh - 96px);overflow-y:auto;' +
    'z-index:2147483000;background:#fbf8f1;color:#222;border:1px solid #999;border-radius:4px;' +
    'box-shadow:0 2px 8px rgba(0,0,0,.35);font:12px/1.35 sans-serif;padding:6px 8px;box-sizing:border-box;text-align:left}' +
    '#' + PANEL_ID + ' *{box-sizing:border-box}' +
    '#' + PANEL_ID + ' .hd{display:flex;align-items:center;gap:6px;font-weight:bold;font-size:13px}' +
    '#' + PANEL_ID + ' .hd span{flex:1}' +
    '#' + PANEL_ID + ' .sec{border-top:1px solid #ddd;margin-top:5px;padding-top:5px}' +
    '#' + PANEL_ID + ' .b{font:inherit;margin:2px 4px 2px 0;padding:1px 6px;cursor:pointer}' +
    '#' + PANEL_ID + ' .tabs .b.on{font-weight:bold;background:#e5dcc6}' +
    '#' + PANEL_ID + ' .row{display:flex;gap:6px;padding:4px 0 4px 4px;border-bottom:1px solid #eee;border-left:3px solid transparent}' +
    '#' + PANEL_ID + ' .row.ready{border-left-color:#4a9a4a}#' + PANEL_ID + ' .row.one{border-left-color:#d0a030}' +
    '#' + PANEL_ID + ' .row.short{border-left-color:#c77}#' + PANEL_ID + ' .row.locked{border-left-color:#999;color:#777}' +
    '#' + PANEL_ID + ' .row>div{flex:1;min-width:0}' +
    '#' + PANEL_ID + ' .ic{width:24px;height:24px;flex:none;display:inline-flex;align-items:center;justify-content:center;' +
    'background:#e8e2d4;border-radius:3px;font-weight:bold;vertical-align:middle;object-fit:contain}' +
    '#' + PANEL_ID + ' .chip{display:inline-block;margin-left:4px;padding:0 4px;border-radius:3px;background:#e8e2d4;font-size:11px;font-weight:normal}' +
    '#' + PANEL_ID + ' .chip.good{background:#cfe8c8}#' + PANEL_ID + ' .chip.warn{background:#f3ddb0}' +
    '#' + PANEL_ID + ' .dim{color:#666}#' + PANEL_ID + ' .note{color:#555;font-style:italic;margin:3px 0}' +
    '#' + PANEL_ID + ' .shelf{cursor:pointer}#' + PANEL_ID + ' .shelf:hover{background:#f0ead9}' +
    '#' + PANEL_ID + ' .ctl{display:flex;flex-wrap:wrap;gap:4px;align-items:center;margin:4px 0}' +
    '#' + PANEL_ID + ' .ctl input{flex:1;min-width:120px;font:inherit}#' + PANEL_ID + ' select{font:inherit}' +
    '#' + PANEL_ID + ' .foot{border-top:1px solid #ddd;margin-top:5px;padding-top:3px;white-space:nowrap;overflow:hidden;text-overflow:ellipsis;color:#444}');

  var panel = el('div');
  panel.id = PANEL_ID;
  panel.style.display = 'none';
  var header = el('div', 'hd');
  var title = el('span');
  var fold = el('button', 'b', '\u2212');
  fold.type = 'button';
  add(header, title, fold);
  var body = el('div');
  var stoveBox = el('div');
  var oddsBox = el('div', 'sec');
  var tabsBox = el('div', 'sec tabs');
  var controls = el('div', 'ctl');
  var filterSelect = el('select');
  var sortLabel = el('span', 'dim');
  var sortSelect = el('select');
  var search = el('input');
  search.type = 'search';
  add(controls, filterSelect, sortLabel, sortSelect, search);
  var listBox = el('div');
  var foot = el('div', 'foot');
  add(body, stoveBox, oddsBox, tabsBox, controls, listBox);
  add(panel, header, body, foot);

  var FILTERS = ['fAll', 'fCanLoad', 'fNew', 'fLocked'];
  var SORTS = ['sNone'].concat(STATS, ['sQuality']);
  FILTERS.forEach(function (key) { var o = el('option'); o.value = key; filterSelect.appendChild(o); });
  SORTS.forEach(function (key) { var o = el('option'); o.value = key; sortSelect.appendChild(o); });

  var view = { overlay: null, rows: {}, tab: 'book', folded: false, status: '', lastStart: 0, toldStart: 0 };

  function attach() {
    if (!document.body) return;
    if (!style.parentNode) (document.head || document.body).appendChild(style);
    if (!panel.parentNode) document.body.appendChild(panel);
  }

  function setText(node, text) { if (node.textContent !== text) node.textContent = text; }

  // ---------- drawing ----------

  function drawStove(overlay) {
    var stove = overlay.stove || {};
    setText(title, stove.name || '');
    stoveBox.textContent = '';
    var facts = [say('speed', stove.speed)];
    if (stove.bonus) facts.push(say('quality', stove.bonus).replace('+-', '-'));
    if (typeof stove.cookSecs === 'number') facts.push(cookTime(stove.cookSecs));
    add(stoveBox, line('dim', joined(facts)));
    var actions = line('');
    if (stove.fuel) add(actions, button(say('topUp', stove.fuel.have), 'topup'));
    if (overlay.last !== null && overlay.last !== undefined) {
      add(actions, button(say('repeat', recipeName(overlay.last)), 'repeat'));
    }
    if (actions.childNodes.length) add(stoveBox, actions);
  }

  function partText(part) {
    var name = { fresh: 'partFresh', rotten: 'partRotten', exact: 'partExact', stove: 'partStove' }[part.kind];
    var label = part.kind === 'season'
      ? (part.count === 1 ? say('partSeason1') : say('partSeasonN', part.count))
      : (name ? word(name) : part.kind);
    return label + ' ' + signed(part.value);
  }

  function drawOdds(overlay) {
    oddsBox.textContent = '';
    var ids = overlay.ids || [];
    var nudges = overlay.nudges || [];
    if (!overlay.odds || (!ids.length && !nudges.length)) { oddsBox.style.display = 'none'; return; }
    oddsBox.style.display = '';
    ids.forEach(function (id, index) {
      var odds = (overlay.lines || [])[index];
      var gives = (overlay.lineGives || [])[index];
      var box = el('div');
      add(box, line('', recipeIcon(id), ' ', el('b', null, recipeName(id))));
      if (odds) {
        add(box, line('', chancesText(odds.chances)));
        add(box, line('dim', joined((odds.parts || []).map(partText))));
      }
      if (gives) add(box, line('dim', givesText(gives)));
      add(oddsBox, box);
    });
    if (ids.length) add(oddsBox, line('dim', say('whyLevel', overlay.level, overlay.floor)));
    nudges.forEach(function (nudge) {
      var text = say(nudge.kind === 'season' ? 'nSeason' : 'nSwap', itemName(nudge.item));
      if (nudge.gain !== null && nudge.gain !== undefined) text += ' (' + say('nGain', nudge.gain) + ')';
      add(oddsBox, line('', button(text, (nudge.kind === 'season' ? 'season|' : 'swap|') + nudge.item)));
    });
  }

  function drawTabs(overlay, counts) {
    var tabs = [['book', 'tabBook'], ['now', 'tabNow'], ['pantry', 'tabPantry'], ['queue', 'tabQueue']];
    if (overlay.unlearned) tabs.push(['unlearned', 'tabUnlearned']);
    if (view.tab === 'unlearned' && !overlay.unlearned) view.tab = 'book';
    tabsBox.textContent = '';
    tabs.forEach(function (tab) {
      var node = el('button', 'b' + (view.tab === tab[0] ? ' on' : ''), word(tab[1]) + ' (' + counts[tab[0]] + ')');
      node.type = 'button';
      node.setAttribute('data-tab', tab[0]);
      tabsBox.appendChild(node);
    });
  }

  function drawControls() {
    Array.prototype.forEach.call(filterSelect.options, function (o) { setText(o, word(o.value)); });
    Array.prototype.forEach.call(sortSelect.options, function (o) { setText(o, word(o.value)); });
    setText(sortLabel, word('sortBy'));
    if (search.placeholder !== word('searchFood')) search.placeholder = word('searchFood');
    var isBookList = view.tab === 'book' || view.tab === 'now' || view.tab === 'unlearned';
    filterSelect.style.display = sortSelect.style.display = sortLabel.style.display = isBookList ? '' : 'none';
    search.style.display = view.tab === 'queue' ? 'none' : '';
  }

  /** Whether the text matches the search box (case-insensitive), or the box is empty. */
  function found() {
    var needle = search.value.trim().toLowerCase();
    if (!needle) return true;
    for (var i = 0; i < arguments.length; i++) {
      if (arguments[i] && String(arguments[i]).toLowerCase().indexOf(needle) >= 0) return true;
    }
    return false;
  }

  function missingText(row) {
    var names = (row.missing || []).map(function (need) {
      return need.type ? say('anyType', typeName(need.id)) : itemName(need.id);
    });
    return names.length ? say('missing', names.join(', ')) : '';
  }

  function drawRow(row, overlay) {
    var node = el('div', 'row ' + row.state);
    var text = el('div');
    var head = line('', el('b', null, recipeName(row.id)));
    if (row.state === 'ready') add(head, chip(word('fCanLoad'), 'good'));
    if (row.state === 'locked') add(head, chip(word('fLocked')));
    if (row.isNew) add(head, chip(word('fNew'), 'warn'));
    if (row.unlearned) {
      add(head, chip(word('unlearnedChip')));
      if (row.showLevel > 0) add(head, chip(say('showsAt', row.showLevel)));
    }
    add(text, head);
    if (row.setAside) add(text, line('dim', word('setAside')));
    var missing = missingText(row);
    if (missing) add(text, line('', missing));
    var where = joined([(row.places || []).join(', '),
      typeof row.hours === 'number' ? timeLeft(row.hours) : '']);
    if (where) add(text, line('dim', where));
    var gives = givesText(row.gives);
    if (gives) add(text, line('dim', gives));
    if (overlay.odds && row.chances) add(text, line('dim', chancesText(row.chances)));
    if (row.state !== 'locked') {
      var actions = line('', button(word('load'), 'fill|' + row.id));
      if (!overlay.queueFull) add(actions, button(word('queue'), 'queue|' + row.id));
      add(text, actions);
    }
    add(node, recipeIcon(row.id), text);
    return node;
  }

  function sortRows(rows) {
    var key = sortSelect.value;
    var score;
    if (key === 'sQuality') score = function (row) { return row.chances ? row.chances[3] : -1; };
    else if (STATS.indexOf(key) >= 0) {
      var at = STATS.indexOf(key);
      score = function (row) { return row.gives ? row.gives[at] || 0 : 0; };
    } else if (view.tab === 'now') {
      // The cook-now list puts the food that spoils soonest first, as its note says.
      score = function (row) { return typeof row.hours === 'number' ? -row.hours : -Infinity; };
    } else return rows;
    return rows.map(function (row, index) { return { row: row, score: score(row), index: index }; })
      .sort(function (a, b) { return b.score - a.score || a.index - b.index; })
      .map(function (entry) { return entry.row; });
  }

  function drawBook(overlay, rows) {
    var filter = filterSelect.value;
    var shown = sortRows(rows.filter(function (row) {
      if (filter === 'fCanLoad' && row.state !== 'ready') return false;
      if (filter === 'fNew' && !row.isNew) return false;
      if (filter === 'fLocked' && row.state !== 'locked') return false;
      var recipe = catalogue.recipes[row.id];
      return found.apply(null, [recipeName(row.id), recipe && itemName(recipe.dish)].concat(
        (row.missing || []).map(function (need) { return need.type ? typeName(need.id) : itemName(need.id); })));
    }));
    shown.forEach(function (row) { listBox.appendChild(drawRow(row, overlay)); });
    return shown.length;
  }

  function drawPantry(overlay) {
    var shelves = overlay.pantry || [];
    if (!shelves.length) { add(listBox, line('note', word('pEmpty'))); return; }
    add(listBox, line('note', word('pantryNote')));
    shelves.forEach(function (shelf) {
      if (!found(itemName(shelf.item))) return;
      var node = el('div', 'row shelf');
      node.setAttribute('data-cmd', 'add|' + shelf.item);
      var item = catalogue.items[shelf.item];
      if (item && item.gives) node.title = givesText(item.gives);
      var keeps = typeof shelf.hours === 'number' ? timeLeft(shelf.hours)
        : shelf.spoiled >= shelf.count ? word('spoiledWord') : word('pKeeps');
      var text = line('', line('', el('b', null, itemName(shelf.item)), ' \u00d7' + shelf.count,
        shelf.spoiled ? chip(say('pSpoiled', shelf.spoiled), 'warn') : null),
        line('dim', joined([keeps, (shelf.places || []).join(', ')])));
      add(node, itemIcon(shelf.item), text);
      listBox.appendChild(node);
    });
  }

  function drawQueue(overlay) {
    var queue = overlay.queue || [];
    add(listBox, line('note', word(queue.length ? 'queueNote' : 'queueNone')));
    queue.forEach(function (id, index) {
      var covered = (overlay.queueCovered || [])[index] !== false;
      var node = el('div', 'row ' + (covered ? 'ready' : 'short'));
      add(node, recipeIcon(id), line('',
        line('', el('b', null, (index + 1) + '. ' + recipeName(id)),
          chip(word(covered ? 'waiting' : 'queueShortChip'), covered ? '' : 'warn')),
        line('', button(word('unqueue'), 'unqueue|' + id))));
      listBox.appendChild(node);
    });
  }

  function draw() {
    attach();
    var overlay = view.overlay;
    setText(foot, view.status);
    foot.title = view.status;
    foot.style.display = view.status ? '' : 'none';
    if (!overlay || !overlay.show) { panel.style.display = 'none'; return; }
    panel.style.display = '';
    body.style.display = view.folded ? 'none' : '';
    setText(fold, view.folded ? '+' : '\u2212');
    drawStove(overlay);
    drawOdds(overlay);
    var rows = overlay.rows;
    var ready = rows.filter(function (row) { return row.state === 'ready'; });
    var unlearned = rows.filter(function (row) { return row.unlearned; });
    drawTabs(overlay, { book: rows.length, now: ready.length, pantry: (overlay.pantry || []).length,
      queue: (overlay.queue || []).length, unlearned: unlearned.length });
    drawControls();
    listBox.textContent = '';
    if (view.tab === 'book') drawBook(overlay, rows);
    else if (view.tab === 'now') {
      add(listBox, line('note', word('nowNote')));
      if (!drawBook(overlay, ready)) add(listBox, line('note', word('nowNone')));
    } else if (view.tab === 'unlearned') {
      add(listBox, line('note', word('unlearnedNote')));
      if (!drawBook(overlay, unlearned)) add(listBox, line('note', word('unlearnedNone')));
    } else if (view.tab === 'pantry') drawPantry(overlay);
    else drawQueue(overlay);
  }

  // ---------- the overlay ----------

  var toldUnknown = {};

  /** Book rows by id: a bare number stands for the row last sent with that id. */
  function keepRows(book) {
    var rows = [];
    (book || []).forEach(function (entry) {
      if (typeof entry === 'number') {
        var kept = view.rows[entry];
        if (kept) rows.push(kept);
        else if (!toldUnknown[entry]) { toldUnknown[entry] = true; post('diag|book row ' + entry + ' sent bare but never in full'); }
      } else if (entry && typeof entry === 'object') {
        view.rows[entry.id] = entry;
        rows.push(entry);
      }
    });
    return rows;
  }

  /** Presses the game's start button once for each new non-zero token. */
  function pressStart(token) {
    if (!token || token === view.lastStart) return;
    var start = document.querySelector(START_BUTTON);
    if (start) {
      view.lastStart = token;
      start.click();
    } else if (view.toldStart !== token) {
      view.toldStart = token;
      post('diag|start button ' + START_BUTTON + ' not found for start ' + token);
    }
  }

  // ---------- events ----------

  panel.addEventListener('click', guard(function (event) {
    var target = event.target;
    while (target && target !== panel) {
      if (target === fold) { view.folded = !view.folded; draw(); return; }
      var tab = target.getAttribute && target.getAttribute('data-tab');
      if (tab) { view.tab = tab; draw(); return; }
      var command = target.getAttribute && target.getAttribute('data-cmd');
      if (command) { post(command); return; }
      target = target.parentNode;
    }
  }));
  filterSelect.addEventListener('change', guard(draw));
  sortSelect.addEventListener('change', guard(draw));
  search.addEventListener('input', guard(draw));
  search.addEventListener('focus', guard(function () { post('focus|1'); }));
  search.addEventListener('blur', guard(function () { post('focus|0'); }));
  // While typing, the keys belong to the box and not to the game's page.
  ['keydown', 'keyup', 'keypress'].forEach(function (name) {
    search.addEventListener(name, function (event) { event.stopPropagation(); });
  });

  // ---------- the global ----------

  window.__slcookinghub = {
    status: guard(function (text) {
      view.status = text === null || text === undefined ? '' : String(text);
      draw();
    }),
    catalog: guard(function (json) {
      json = json || {};
      catalogue = { types: byId(json.types), items: byId(json.items), recipes: byId(json.recipes) };
      draw();
    }),
    cooking: guard(function (json) {
      json = json || {};
      if (!json.show) {
        if (document.activeElement === search) search.blur();
        view.overlay = { show: false };
        draw();
        return;
      }
      json.rows = keepRows(json.book);
      view.overlay = json;
      draw();
      pressStart(json.start);
    }),
  };

  window.addEventListener('vuplexready', whenConnected);
  whenConnected();
  if (!isReady) {
    var poll = setInterval(function () {
      whenConnected();
      if (isReady) clearInterval(poll);
    }, 250);
  }
  if (!document.body) document.addEventListener('DOMContentLoaded', guard(attach));
  else attach();
})();
