# Stand-in for the engine's Compare script: the comparisons that the standard shapes name.
import datetime


def item1_contains_item2(first_item, second_item):
    return second_item in first_item


def does_list_contain_any_items(list_object):
    return len(list_object) > 0


def does_list_contain_item(list_object, Item):
    return Item in list_object


def is_time_number_of_seconds_ago(date_Time, interval_in_seconds):
    if isinstance(date_Time, str):
        date_Time = datetime.datetime.fromisoformat(date_Time)
    return (datetime.datetime.now() - date_Time).total_seconds() <= interval_in_seconds


def is_first_item_equal_to_second_item(first_item, second_item):
    return first_item == second_item


def is_first_item_greater_or_equal_than_second_item(first_item, second_item):
    return first_item >= second_item


def is_first_item_greater_than_second_item(first_item, second_item):
    return first_item > second_item


def is_first_item_less_or_equal_than_second_item(first_item, second_item):
    return first_item <= second_item


def is_first_item_less_than_second_item(first_item, second_item):
    return first_item < second_item


def is_object_empty(inspected_object):
    return not inspected_object
