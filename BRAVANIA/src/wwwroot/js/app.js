// Functions the app's components call, through JS interop or from their markup.

// Blurs the page behind a dialog: "5" while the dialog is open, "0" when it closes.
function BlurPropertyPage(selector, px) {
    var page = document.querySelector(selector);
    if (page) {
        page.style.filter = "blur(" + px + "px)";
    }
}

// Opens or closes a note on the What's new page; element is the note's title row.
function OpenCloseItem(element) {
    var item = element.parentElement;
    item.style.height = item.style.height == "auto" ? element.offsetHeight + "px" : "auto";
}

// Swipe to delete in the link list of Add list: an item dragged to the right by more than a third
// of its width is deleted; a shorter drag puts it back.
var swipeStart = null;
var swipeMoved = 0;

function AddListItemsTouchStart(event, element) {
    SwipeStart(event.touches[0].clientX);
}

function AddListItemsTouchMove(event, element) {
    SwipeMove(element, event.touches[0].clientX);
}

function AddListItemsTouchend(element, id) {
    SwipeEnd(element, id);
}

function AddListItemsMouseDown(event, element) {
    SwipeStart(event.clientX);
}

function AddListItemsMouseMove(event, element) {
    SwipeMove(element, event.clientX);
}

// Also called on mouseout, which fires too when the pointer moves onto the item's own text.
function AddListItemsMouseUp(element, id) {
    if (window.event && window.event.type == "mouseout" && element.contains(window.event.relatedTarget)) {
        return;
    }
    SwipeEnd(element, id);
}

function SwipeStart(x) {
    swipeStart = x;
    swipeMoved = 0;
}

function SwipeMove(element, x) {
    if (swipeStart === null) {
        return;
    }
    swipeMoved = Math.max(0, x - swipeStart);
    element.style.transform = "translateX(" + swipeMoved + "px)";
}

function SwipeEnd(element, id) {
    if (swipeStart === null) {
        return;
    }
    swipeStart = null;
    element.style.transform = "";
    if (swipeMoved > element.offsetWidth / 3) {
        DotNet.invokeMethodAsync('BRAVANIA', 'DeleteCallBack', id);
    }
}
